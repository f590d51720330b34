/*
 * Talks over UDP to a scanning range device: one socket receives point packets (MSOP), one
 * receives parameter packets (DIFOP), and a third sends parameter writes. Connect opens the
 * sockets, starts ProcessDifop on a background task and waits on _syncer until a valid parameter
 * packet is parsed. That packet is kept in _lastParametersBuffer as the template SetParameters
 * edits and sends. StartAction, which must follow Connect, runs ProcessMsop. ProcessMsop detects
 * single or double echo, turns each block into a polar and a Cartesian point, and raises the data
 * event with a copy of each frame when the next frame marker arrives.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using CX1S3Lib.Sdk;

namespace CX1S3Lib.Models;

public class CX1S3 : Contracts.AbstractNetworkClient
{
    /// <summary>
    /// Used in milliseconds for both socket receive timeouts and the waits on _syncer; the
    /// constructor uses it when timeout is 0.
    /// </summary>
    private const ushort DefaultTimeout = 5000;
    
    /// <summary>
    /// Only MSOP datagrams of exactly 1212 bytes are decoded and only DIFOP datagrams of 1206 bytes
    /// are considered; SetParameters also sends 1206 bytes.
    /// </summary>
    private const int ReceivedMsopBufferSize = 1212;
    private const int ReceivedDifopBufferSize = 1206;

    /// <summary>
    /// Local port the MSOP socket binds in Connect; a change affects only the next Connect.
    /// </summary>
    private ushort _localMsopPort = 2368;
    public ushort LocalMsopPort
    {
        get => _localMsopPort;
        set
        {
            _localMsopPort = value;
            OnPropertyChanged(nameof(LocalMsopPort));
        }
    }

    private ushort _localDifopPort = 2369;
    public ushort LocalDifopPort
    {
        get => _localDifopPort;
        set
        {
            _localDifopPort = value;
            OnPropertyChanged(nameof(LocalDifopPort));
        }
    }

    /// <summary>
    /// The remote ports are crossed relative to the local defaults: MSOP data is expected from
    /// remote 2369, and parameter traffic goes to remote 2368.
    /// </summary>
    private const ushort RemoteMsopPort = 2369;
    private const ushort RemoteDifopPort = 2368;

    private UdpClient _msopClient;
    private UdpClient _difopClient;
    /// <summary>
    /// Used only to send parameter writes; it binds no fixed local port.
    /// </summary>
    private UdpClient _ucwpClient;
    
    /// <summary>
    /// Time of the first marker seen after StartAction; frame timestamps are seconds since then.
    /// </summary>
    private DateTime _startTime;
    private bool _isInitialFrame;

    /// <summary>
    /// ProcessDifop parses into this same instance, and GetActionParameters hands it out.
    /// </summary>
    private CX1S3ScannerParametersModel _deviceParameters;

    /// <summary>
    /// Set by Connect and SetParameters to ask ProcessDifop for a fresh read. ProcessDifop clears
    /// it after a valid packet and ignores parameter packets while it is false.
    /// </summary>
    private bool _isScanParametersUpdateRequired;
    /// <summary>
    /// Guards the read of _deviceParameters in GetActionParameters and the closing of the sockets
    /// in Disconnect.
    /// </summary>
    private readonly object _locker;
    /// <summary>
    /// Signalled by ProcessDifop after a valid parameter packet; Connect and SetParameters wait on
    /// it.
    /// </summary>
    private readonly AutoResetEvent _syncer;
    /// <summary>
    /// Last raw parameter packet, header included; SetParameters rewrites it in place and sends it.
    /// </summary>
    private byte[] _lastParametersBuffer;
    
    /// <summary>
    /// 0 while the echo type is unknown, 1 for single echo, 2 for double echo; StartAction resets
    /// it to 0.
    /// </summary>
    private int _echoValue;
    
    /// <summary>
    /// A timeout of 0 selects DefaultTimeout, so new CX1S3(2368, 2369, host) waits 5000 ms. No
    /// socket is opened until Connect.
    /// </summary>
    public CX1S3(ushort localMsopPort, ushort localDifopPort, string remoteHost, ushort timeout = 0)
    {
        _locker = new object();
        _syncer = new AutoResetEvent(false);
        
        Name = nameof(CX1S3);
        RemoteHost = remoteHost;
        LocalMsopPort = localMsopPort;
        LocalDifopPort = localDifopPort;
        Timeout = timeout == 0 ? DefaultTimeout : timeout;

        _deviceParameters = new CX1S3ScannerParametersModel();

        IsInitialized = true;
    }
    
    /// <inheritdoc/>
    public override bool GetActionParameters(ref object[] parameters)
    {
        var isok = true;
        lock (_locker)
        {
            // The caller gets the live model, not a copy, so its fields change whenever
            // ProcessDifop parses a new packet.
            parameters = [_deviceParameters];
        }
        return isok;
    }

    /// <inheritdoc/>
    public override bool SetActionParameters(params object[] args)
    {
        var isok = true;
        if (args != null)
        {
            foreach (var arg in args)
            {
                var parameters = arg as CX1S3ScannerParametersModel;
                if (parameters!=null)
                {
                    // SetParameters blocks until the device reports back valid parameters, at most
                    // Timeout, or returns at once if no parameter packet has been received yet;
                    // either failure makes the result false.
                    isok &= SetParameters(parameters);
                    // EchoMode is not part of the packet SetParameters builds. It is copied here
                    // even when that call failed, and ProcessMsop reads it to choose which echoes
                    // become points.
                    _deviceParameters.EchoMode = parameters.EchoMode;
                }
                else if (arg is ushort echoMode)
                {
                    // A bare ushort sets only the echo mode, capped at 3: for example, 5 becomes
                    // 3.
                    _deviceParameters.EchoMode = Math.Min(Math.Max(echoMode, (ushort)0), (ushort)3);
                }
            }
        }

        base.SetActionParameters(args);
        
        return isok;
    }
    
    /// <inheritdoc/>
    public override bool Connect()
    {
        var isok = true;
        // When CanConnect is false, nothing is opened and an error is reported.
        if (CanConnect)
        {
            IsConnecting = true;
            
            if (isok)
            {
                try
                {
                    // Connecting a UDP socket sets its default peer, so receives on it accept only
                    // datagrams from RemoteHost at that port.
                    _msopClient = new UdpClient(LocalMsopPort);
                    _msopClient.Client.ReceiveTimeout = Timeout;
                    _msopClient.Connect(RemoteHost, RemoteMsopPort);
                
                    _difopClient = new UdpClient(LocalDifopPort);
                    _difopClient.Client.ReceiveTimeout = Timeout;
                    _difopClient.Connect(RemoteHost, RemoteDifopPort);
                    
                    _ucwpClient = new UdpClient();
                    _ucwpClient.Client.ReceiveTimeout = Timeout;
                    _ucwpClient.Connect(RemoteHost, RemoteDifopPort);

                    // Both flags must be set before ProcessDifop starts: its loop runs only while
                    // IsConnected holds, and it ignores parameter packets unless an update is
                    // requested.
                    _isScanParametersUpdateRequired = true;
                    IsConnected = true;
                    
                    // Connect blocks until the first valid parameter packet arrives, because
                    // SetParameters needs _lastParametersBuffer as a template. If none arrives
                    // within Timeout, Connect fails.
                    Task.Run(() => { ProcessDifop(); });
                    // The timeout is thrown into the catch below, so it takes the same error and
                    // cleanup path as a socket error.
                    if (!_syncer.WaitOne(Timeout)) throw new TimeoutException();
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this,
                        new Contracts.ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}",
                            Name, ex.Message));
                    isok = false;
                    // Releases the ports bound above, so the next Connect can bind them.
                    Disconnect();
                    IsConnected = false;
                }
            }
            
            IsConnecting = false;
        }
        else
        {
            CallErrorRaisedEvent(this,
                new Contracts.ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.",
                    Name));
            isok = false;
        }

        if (isok)
        {
            // The base connect runs only after the device has answered with valid parameters.
            isok = base.Connect();
        }

        return isok;
    }

    /// <inheritdoc/>
    public override bool StartAction()
    {
        var isok = true;
        
        if (isok)
        {
            isok = base.StartAction();
        }

        if (isok)
        {
            // Each capture starts fresh: points before the first marker are discarded, and the
            // echo type is detected again.
            _isInitialFrame = true;
            _echoValue = 0;
            // ProcessMsop runs on a pool thread for as long as IsStarted holds.
            Task.Run(ProcessMsop);
        
            if (!isok)
            {
                CallErrorRaisedEvent(this,
                    new Contracts.ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.",
                        Name));
            }
        }

        return isok;
    }
    
    /// <inheritdoc/>
    public override bool StopAction()
    {
        var isok = true;
        
        // Stopping when not started does nothing and still reports success.
        if (!IsStarted)
        {
            return isok;
        }

        // ProcessMsop sees the stop only after its current Receive returns, which can take up to
        // Timeout.
        base.StopAction();

        return isok;
    }
    
    /// <inheritdoc/>
    public override bool Disconnect()
    {
        var isok = true;
        if (IsConnected)
        {
            // Capture is stopped first so that ProcessMsop's loop condition turns false. Closing
            // the sockets then makes any Receive still blocked in either loop end with an
            // exception.
            StopAction();
            
            lock (_locker)
            {
                _msopClient.Close();
                _difopClient.Close();
                _ucwpClient.Close();
            }
        }
        
        base.Disconnect();

        return isok;
    }
    
    /// <inheritdoc/>
    public override void Dispose()
    {
        // Disconnect closes the sockets only while IsConnected is true; the null checks below
        // cover clients that were never created.
        Disconnect();
       
        if (_msopClient != null) _msopClient.Dispose();
        if (_difopClient != null) _difopClient.Dispose();
        if (_ucwpClient != null) _ucwpClient.Dispose();
        
        base.Dispose();
    }

    /// <summary>
    /// Points build up in frame across datagrams until the next frame marker. At that marker the
    /// finished frame is emitted and a new one is begun.
    /// </summary>
    private void ProcessMsop()
    {
        List<byte> totalBinFrame = new List<byte>();

        CX1S3ScannerFrameModel frame = new CX1S3ScannerFrameModel();

        while (IsStarted)
        {
            // The sender address written back by Receive is not used.
            var remoteEp = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                var receivedBuffer = _msopClient.Receive(ref remoteEp);
                totalBinFrame.AddRange(receivedBuffer);

                // Packets are only handled at exactly 1212 bytes. A packet of any other size is
                // dropped, so it cannot throw off the packets that follow.
                if (totalBinFrame.Count != ReceivedMsopBufferSize)
                {
                    totalBinFrame.Clear();
                    continue;
                }

                #region Пытаемся узнать эхо

                // The echo type is detected once per capture by trying every offset of the packet.
                // The double marker is tried before the single one: its first seven bytes equal
                // the single marker, so a double-echo packet would otherwise match as single.
                if (_echoValue == 0)
                {
                    for (int i = 0; i < ReceivedMsopBufferSize; i++)
                    {
                        if (totalBinFrame.Skip(i)
                            .Take(Sdk.Sdk.DoubleEchoInitialFrame.Length)
                            .SequenceEqual(Sdk.Sdk.DoubleEchoInitialFrame))
                        {
                            _echoValue = 2;
                            break;
                        }

                        if (totalBinFrame.Skip(i)
                            .Take(Sdk.Sdk.SingleEchoInitialFrame.Length)
                            .SequenceEqual(Sdk.Sdk.SingleEchoInitialFrame))
                        {
                            _echoValue = 1;
                            break;
                        }
                    }
                }

                #endregion

                // Until a marker has been seen, whole packets are dropped, since the block size
                // depends on the echo type.
                if (_echoValue == 0)
                {
                    totalBinFrame.Clear();
                    continue;
                }

                #region Перебор точек в кадре

                // Single echo uses 7-byte blocks at 0, 7, …, 1190 (171 blocks); double echo uses
                // 11-byte blocks at 0, 11, …, 1188 (109 blocks). In each case the marker length
                // equals the block size, so a marker fills one block.
                int blockStartLimit = 1197;
                int blockSize = 7;
                
                byte[] frameMarker = Sdk.Sdk.SingleEchoInitialFrame;
                if (_echoValue == 2)
                {
                    blockStartLimit = 1199;
                    blockSize = 11;

                    frameMarker = Sdk.Sdk.DoubleEchoInitialFrame;
                }
                
                for (int absIndex = 0; absIndex < blockStartLimit; absIndex += blockSize)
                {
                    // A block holding the marker closes the current frame instead of carrying a
                    // point.
                    if (totalBinFrame.Skip(absIndex)
                        .Take(frameMarker.Length)
                        .SequenceEqual(frameMarker))
                    {
                        var current = DateTime.Now;
                        if (_isInitialFrame)
                        {
                            _startTime = current;
                        }

                        // The closing frame is emitted only if it has points and was not begun
                        // before this capture's first marker. The listener gets a copy.
                        if (frame.RawPoints.Any() && !_isInitialFrame)
                        {
                            var output = frame.Clone();
                            CallDataReceivedEvent(this,
                                new Contracts.NetworkDataReceivedEventArgs(
                                    Contracts.NetworkDataReceivedEventArgs.DataTypeEnum.dtANY, output));
                        }

                        // Timestamp example: a marker arriving 0.25 s after the first one gives
                        // 0.25; the first frame gets 0.
                        frame = new CX1S3ScannerFrameModel();
                        frame.LaserScanerFrame = new LaserScannerFrameModel
                        {
                            Timestamp = (current - _startTime).TotalSeconds
                        };
                        frame.RawPoints.Clear();

                        _isInitialFrame = false;
                        continue;
                    }
                    
                    // Вертикальный угол (V.Angle)
                    byte vAngle = 0;
                    
                    // Азимут (Azimuth)
                    float horAngle = BinaryPrimitives.ReadUInt16BigEndian(
                        [totalBinFrame[absIndex+1], totalBinFrame[absIndex+2]])/100.0f;

                    // Расстояние 1-го эха
                    ushort distanceT1 = BinaryPrimitives.ReadUInt16BigEndian(
                        [totalBinFrame[absIndex+3], totalBinFrame[absIndex+4]]);
                    // Azimuth is bytes 1–2 big-endian in hundredths of a degree, so 0x1F 0x40
                    // (8000) is 80.00°. Distance is bytes 3–4 as the whole part plus byte 5 in
                    // 1/256 units: 0x00 0x0A and 0x80 give 10 + 128/256 = 10.5.
                    byte fractional1 = totalBinFrame[absIndex+5];
                    float distance1 = (distanceT1 + fractional1 / 256.0f);
                    
                    // Интенсивность 1-го эха
                    byte intensity1 = totalBinFrame[absIndex + 6];

                    // Расстояние 2-го эха
                    int distance2 = 0;
                    // With single echo, the second echo keeps distance 0 and intensity 0.
                    float fractional2 = 0f;
                    float distance2F = distance2 + fractional2 / 256.0f;
                    // Интенсивность 2-го эха
                    byte intensity2 = 0;

                    if (_echoValue == 2)
                    {
                        ushort distance2T = BinaryPrimitives.ReadUInt16BigEndian(
                            [totalBinFrame[absIndex + 7], totalBinFrame[absIndex + 8]]);
                        // Double echo adds bytes 7–8 (whole part), 9 (fraction) and 10 (intensity)
                        // for the second echo.
                        fractional2 = totalBinFrame[absIndex + 9] / 256.0f;
                        distance2F = distance2T + fractional2;
                        intensity2 = totalBinFrame[absIndex + 10];
                    }

                    #region Расчеты

                    // vAngle is 0 here, so verAngleRad is 0 and z is 0. x and y reduce to
                    // distance·cos and distance·sin of the azimuth: 10.5 at 90° gives x ≈ 0, y =
                    // 10.5.
                    double verAngleRad = vAngle * Math.PI / 180.0;
                    double horAngleRad = horAngle * Math.PI / 180.0;
                    
                    // Mode 0 keeps the first echo, mode 1 the second, mode 2 both. Mode 3 keeps
                    // the second when its distance is above 0 and otherwise the first. A
                    // single-echo stream always yields its first echo, whatever the mode.
                    if (_deviceParameters.EchoMode == 0 || (_deviceParameters.EchoMode == 2) 
                                                        || (_deviceParameters.EchoMode == 3 && distance2F.CompareTo(0.0f) <= 0)
                                                        || (_echoValue == 1))
                    {
                        frame.RawPoints.Add(new RawPointModel()
                        {
                            VAngle = vAngle,
                            Azimuth = horAngle,
                            Distance = distance1,
                            Intensity = intensity1
                        });

                        var x = distance1 * Math.Cos(horAngleRad) * Math.Cos(verAngleRad);
                        var y = distance1 * Math.Sin(horAngleRad) * Math.Cos(verAngleRad);
                        var z = distance1 * Math.Sin(verAngleRad);
                        
                        frame.LaserScanerFrame.Lines[0].Add(new Point3D<double>
                        {
                            X = x,
                            Y = y,
                            Z = z,
                            Intensity = Math.Min(intensity1, (byte)255)
                        });
                    }
                    
                    if (_deviceParameters.EchoMode == 1 || (_deviceParameters.EchoMode == 2) 
                                                        || (_deviceParameters.EchoMode == 3 && distance2F.CompareTo(0.0f) > 0))
                    {
                        // Single-echo data never filled the second-echo fields, so it adds no
                        // second point.
                        if (_echoValue == 2)
                        {
                            frame.RawPoints.Add(new RawPointModel()
                            {
                                VAngle = vAngle,
                                Azimuth = horAngle,
                                Distance = distance2F,
                                Intensity = intensity2
                            });

                            var x = distance2F * Math.Cos(horAngleRad) * Math.Cos(verAngleRad);
                            var y = distance2F * Math.Sin(horAngleRad) * Math.Cos(verAngleRad);
                            var z = distance2F * Math.Sin(verAngleRad);
                        
                            frame.LaserScanerFrame.Lines[0].Add(new Point3D<double>
                            {
                                X = x,
                                Y = y,
                                Z = z,
                                Intensity = Math.Min(intensity2, (byte)255)
                            });
                        }
                    }

                    #endregion
                }

                #endregion
                
                // Clearing here keeps totalBinFrame holding exactly one datagram at the length
                // check.
                totalBinFrame.Clear();
            }
            catch (Exception ex)
            {
                CallErrorRaisedEvent(this,
                    new Contracts.ErrorRaisedEventArgs("{0}: Ошибка получения данных кадра: {1}.",
                        Name, ex.Message));
                // Any failure, including a receive that times out after Timeout ms without data,
                // reports an error and ends this receive loop.
                break;
            }
        }
    }

    private void ProcessDifop()
    {
        while (IsConnected)
        {
            var remoteEp = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                var receivedBuffer = _difopClient.Receive(ref remoteEp);
                // Datagrams of other lengths are skipped, not treated as errors.
                if (receivedBuffer.Length != ReceivedDifopBufferSize)
                {
                    continue;
                }

                // Reports arriving while no update is requested are discarded, so
                // _deviceParameters changes only in answer to Connect or SetParameters.
                if (!_isScanParametersUpdateRequired)
                {
                    continue;
                }

                // A parameter report is recognised by GetParametersHeader at its start; everything
                // after those 8 bytes goes to Parse.
                if (receivedBuffer
                    .Take(CX1S3Lib.Sdk.Sdk.GetParametersHeader.Length)
                    .SequenceEqual(CX1S3Lib.Sdk.Sdk.GetParametersHeader))
                {
                    // Stored before parsing, so it becomes the SetParameters template whether or
                    // not Parse accepts it.
                    _lastParametersBuffer = receivedBuffer;
                    
                    var data = receivedBuffer
                        .Skip(CX1S3Lib.Sdk.Sdk.GetParametersHeader.Length)
                        .ToArray();

                    _deviceParameters.Parse(data);

                    // An invalid report leaves the request open, so the loop takes the next report
                    // and the waiter stays blocked.
                    if (_deviceParameters.IsValid)
                    {
                        _isScanParametersUpdateRequired = false;
                        _syncer.Set();
                    }
                }
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
            {
                // No parameter packet within Timeout: the loop keeps listening while connected, so
                // later parameter writes still get their answer.
            }
            catch (Exception ex)
            {
                // Any other failure, such as the socket being closed by Disconnect, reports an
                // error and ends the loop.
                CallErrorRaisedEvent(this,
                    new Contracts.ErrorRaisedEventArgs("{0}: Ошибка получения данных устройства: {1}.",
                        Name, ex.Message));
                break;
            }
        }
    }

    /// <summary>
    /// Builds a write packet from the last parameter report, sends it, then waits for the device to
    /// report valid parameters again. Returns whether that wait succeeded.
    /// </summary>
    private bool SetParameters(CX1S3ScannerParametersModel parameters)
    {
        if (_lastParametersBuffer == null || _lastParametersBuffer.Length < ReceivedDifopBufferSize)
        {
            return false;
        }

        // buffer is the same array as _lastParametersBuffer, so the write happens in place. Every
        // byte not overwritten below keeps the value the device last reported.
        var buffer = _lastParametersBuffer;
        
        int index = 0;
        // With the 8-byte header and a 6-byte MAC, the fields run back to back: speed 8–9, remote
        // IP 10–13, local IP 14–17, MAC 18–23, MSOP port 24–25, DIFOP port 26–27.
        foreach (var item in Sdk.Sdk.SetParametersHeader)
        {
            buffer[index++] = item;
        }
        
        var rotateSpeed = new byte[] {0x00, 0x00};
        // Speed is sent in units of 1/20: 60 becomes 1200, bytes 0x04 0xB0; Parse divides by 20
        // again.
        BinaryPrimitives.WriteUInt16BigEndian(rotateSpeed, (ushort)(parameters.RotateSpeed * 20));
        
        foreach (var item in rotateSpeed)
        {
            buffer[index++] = item;
        }

        // An address that fails to parse or is no IPv4 is refused (FormatException), not written as zero bytes.
        var remoteIp = Contracts.Tools.NetworkTools.IPv4Bytes(parameters.RemoteIP);
        foreach (var item in remoteIp)
        {
            buffer[index++] = item;
        }

        var localIp = Contracts.Tools.NetworkTools.IPv4Bytes(parameters.LocalIP);
        
        foreach (var item in localIp)
        {
            buffer[index++] = item;
        }
        
        // The MAC is copied byte for byte with no length check, so its length decides where the
        // ports land.
        foreach (var item in parameters.MacAddress)
        {
            buffer[index++] = item;
        }

        var msopPort= new byte [] {0x00, 0x00};
        BinaryPrimitives.WriteUInt16BigEndian(msopPort, parameters.PortMsop);
        foreach (var item in msopPort)
        {
            buffer[index++] = item;
        }
        
        var difopPort= new byte [] {0x00, 0x00};
        BinaryPrimitives.WriteUInt16BigEndian(difopPort, parameters.PortDifop);
        foreach (var item in difopPort)
        {
            buffer[index++] = item;
        }

        // The view flag goes to the fixed offset 40: 0 when IsRotate is true, 1 otherwise.
        index = 40;
        
        var angleView = new byte[] { 0x00, 0x00 };
        BinaryPrimitives.WriteUInt16BigEndian(angleView, (ushort)(parameters.IsRotate ? 0 : 1));
        foreach (var item in angleView)
        {
            buffer[index++] = item;
        }
        
        // The tail always takes the last two bytes of the packet, 1204 and 1205.
        index = ReceivedDifopBufferSize - 2;
        foreach (var item in Sdk.Sdk.GetSetParametersTail)
        {
            buffer[index++] = item;
        }

        // Sent through _ucwpClient to RemoteHost at port 2368.
        _ucwpClient.Send(buffer, buffer.Length);
        // The pause lets the device apply the change before a fresh parameter read is requested;
        // the wait then blocks until valid data returns, at most Timeout. A signal left from an
        // earlier read that came too late is cleared first.
        Thread.Sleep(1000);

        _syncer.Reset();
        _isScanParametersUpdateRequired = true;
        return _syncer.WaitOne(Timeout);
    }
}
