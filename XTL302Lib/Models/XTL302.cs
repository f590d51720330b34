/*
 * Drives a TCP laser scanner. Connect opens the socket and starts the Process receive loop on a
 * background task, then authenticates and puts the device in Idle. Each request method writes a
 * packet and blocks on _syncer until the loop stores the matching Response in _lastDataPacket.
 * Requests therefore need the loop running and must not overlap, since they share that one slot.
 * Stream packets go to HandlePoints, which turns distance readings into points of _currentFrame.
 * At every frame index 0 after the first, it publishes a copy of the finished frame through the
 * data-received event, timestamped from _starttime.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Contracts;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using XTL302Lib.Enums;

namespace XTL302Lib.Models
{
    public class XTL302 : AbstractNetworkClient
    {
        private TcpClient _client;
        /// <summary>
        /// Set by the receive loop after it stores a Response packet; each request method waits on
        /// it for up to _timeout.
        /// </summary>
        private AutoResetEvent _syncer = new AutoResetEvent(false);
        /// <summary>
        /// Latest Response packet, written on the receive thread and read by the requesting thread
        /// once its wait succeeds.
        /// </summary>
        private BasePacketModel _lastDataPacket;
        private XTL302ScannerParametersModel _deviceParameters = new XTL302ScannerParametersModel();
        /// <summary>
        /// Degrees between successive points, indexed by PointsPerDegree - 1 after clamping to
        /// 1..5; for example, 3 points per degree gives 0.333.
        /// </summary>
        private readonly float[] _angleSteps = new float[] { 1.0f, 0.5f, 0.333f, 0.25f, 0.2f };
        private float _angleStep;
        /// <summary>
        /// Azimuth, in the same degrees as StartAngle, given to the next incoming point; reset to
        /// StartAngle at each frame index 0.
        /// </summary>
        private float _lastAngle;
        private XTL302ScannerFrameModel _currentFrame;
        /// <summary>
        /// Origin for frame timestamps, set at the first frame index 0 after StartAction and again
        /// by SetSyncFrame.
        /// </summary>
        private DateTime _starttime;
        /// <summary>
        /// True until the first frame index 0 after StartAction, so packets from a sweep already in
        /// progress are dropped.
        /// </summary>
        private bool _isInitialFrame;

        private NetworkStream _stream;
        private BinaryWriter _writer;
        private BinaryReader _reader;
        /// <summary>
        /// Serialises packet reads in Process with Disconnect clearing IsConnected and closing the
        /// streams.
        /// </summary>
        private object _locker = new object();
        /// <summary>
        /// Guards _starttime between SetSyncFrame callers and the receive thread.
        /// </summary>
        private object _syncLocker = new object();

        private const ushort DefaultTimeout = 5000;

        public XTL302(string remotehost, int remoteport, ushort timeout = 0)
        {
            Name = "XT-L302";
            RemoteHost = remotehost;
            RemotePort = remoteport;
            // A timeout of 0 selects the 5000 ms default; Connect also uses this value as the
            // socket receive timeout.
            Timeout = timeout == 0 ? DefaultTimeout : timeout;
            IsInitialized = true;
        }

        /// <summary>
        /// Queries scanner settings first, then network settings, and returns them in that order in
        /// parameters; a timed-out query yields that model's constructor defaults.
        /// </summary>
        public override bool GetActionParameters(ref object[] parameters)
        {
            var success = true;

            var scannerParameters = GetParameters();
            var networkParameters = GetIP();
            parameters = new object[] { scannerParameters, networkParameters };
            
            return success;
        }
        
         /// <summary>
         /// Applies each recognised model in args. A failed scanner-settings write raises an error
         /// and skips the remaining args, while network models go to SetIP. The base implementation
         /// runs in every case.
         /// </summary>
         public override bool SetActionParameters(params object[] args)
        {
            var success = true;

            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (arg is XTL302ScannerParametersModel scannerParameters)
                    {
                        success = SetParameters(scannerParameters);
                        if (!success)
                        {
                            CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка установки параметров сканирования.", Name));
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (arg is XTL302NetworkParametersModel networkParameters)
                    {
                        success = SetIP(networkParameters);
                        success = true;
                    }
                }
            }

            base.SetActionParameters(args);
            return success;
        }

        public override bool Connect()
        {
            var success = true;

            if (CanConnect)
            {
                IsConnecting = true;

                if (success)
                {
                    try
                    {
                        _client = new TcpClient();
                        // With this set, a socket read that gets no data for Timeout ms fails with
                        // an exception, which ends the Process loop.
                        _client.ReceiveTimeout = Timeout;
                        _client.Connect(RemoteHost, RemotePort);
                        _stream = _client.GetStream();
                        _writer = new BinaryWriter(_stream);
                        _reader = new BinaryReader(_stream);

                        IsConnected = true;

                        // The loop must be running before Authentication below, because request
                        // methods receive responses only through it.
                        Task.Run(() => Process());
                    }
                    catch (Exception ex)
                    {
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", Name, ex.Message));
                        success = false;
                        IsConnected = false;
                    }
                }
                IsConnecting = false;
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", Name));
                success = false;
            }

            // Each later step runs only if every earlier one succeeded: authenticate, switch the
            // device to Idle, then call the base Connect.
            if (success)
            {
                success = Authentication();
                if (!success)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка аутентификации.", Name));
                }
            }

            if (success)
            {
                success = SetState(DeviceState.Idle);
            }

            if (success)
            {
                success = base.Connect();
            }

            return success;
        }

        public override bool StartAction()
        {
            bool success = true;

            if (success)
            {
                success = base.StartAction();
            }

            if (success)
            {
                // Settings are read fresh from the device so point azimuths start at StartAngle
                // and advance by the step chosen below.
                _deviceParameters = GetParameters();
                _lastAngle = _deviceParameters.StartAngle;
                // Clamps PointsPerDegree to 1..5 before indexing; for example, 0 becomes 1 (step
                // 1.0) and 7 becomes 5 (step 0.2).
                var index = Math.Min(Math.Max((int)_deviceParameters.PointsPerDegree, 1), _angleSteps.Length) - 1;
                _angleStep = _angleSteps[index];
                // The frame and initial flag are reset before Measurement is requested, so the
                // first stream packets land in a clean state.
                _currentFrame = new XTL302ScannerFrameModel();
                _isInitialFrame = true;
                success = SetState(DeviceState.Measurement);
                if (!success)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
                }
            }

            return success;
        }

        public override bool StopAction()
        {
            var success = true;

            if (!_isstarted)
                return true;

            // The Idle request's result does not affect the value returned.
            SetState(DeviceState.Idle);

            base.StopAction();
            return success;
        }

        public override bool Disconnect()
        {
            var success = true;

            if (_isconnected)
            {
                StopAction();

                // Clearing IsConnected inside _locker makes the receive loop return at its next
                // check instead of reading from the closed streams.
                lock (_locker)
                {
                    IsConnected = false;
                    _stream.Close();
                    _writer.Close();
                    _reader.Close();
                    _client.Close();
                }
            }

            base.Disconnect();
            return success;
        }

        public override void Dispose()
        {
            Disconnect();

            if (_client != null)
            {
                _client.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Restarts the timestamp origin, so frames published later are timed in seconds from this
        /// call.
        /// </summary>
        public void SetSyncFrame()
        {
            lock (_syncLocker)
            {
                _starttime = DateTime.Now;
            }
        }

        #region Private
        /// <summary>
        /// Runs until IsConnected is cleared or a read throws. Stream packets for the two measure
        /// functions are parsed as points, with GetIpOrMeasure1State carrying distances only.
        /// Response packets are handed to the waiting request, and any exception ends the loop with
        /// an error event.
        /// </summary>
        private void Process()
        {
            try
            {
                while (IsConnected)
                {
                    var packet = new BasePacketModel();
                    lock (_locker)
                    {
                        if (!IsConnected)
                        {
                            return;
                        }

                        packet.Read(_reader);
                    }

                    if (packet.FrameType == FrameType.Stream)
                    {
                        if (packet.Function == Function.GetVersionOrHeartbeat)
                        {

                        }
                        else if (packet.Function == Function.GetIpOrMeasure1State)
                        {
                            HandlePoints(packet.Data, false);
                        }
                        else if (packet.Function == Function.GetMeasurementParameterOrMeasure2State)
                        {
                            HandlePoints(packet.Data);
                        }
                    }
                    else if (packet.FrameType == FrameType.Response)
                    {
                        _lastDataPacket = packet;
                        _syncer.Set();
                    }
                }
            }
            catch (Exception e)
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Приём данных прерван. {1}", Name, e.Message));
            }
        }

        /// <summary>
        /// Two-step handshake: the identification response supplies a password, which goes back in
        /// the authentication request along with the remote host and the port, sent twice. Returns
        /// false on either timeout or on a rejected response.
        /// </summary>
        private bool Authentication()
        {
            var identificationRequest = new IdentificationRequestModel();
            identificationRequest.Write(_writer);
            _writer.Flush();

            if (!_syncer.WaitOne(_timeout))
            {
                return false;
            }

            var identificationResponse = new IdentificationResponseModel(_lastDataPacket);
            identificationResponse.ProcessData();

            var authenticationRequest = new AuthenticationRequestModel(RemoteHost, (ushort)RemotePort, (ushort)RemotePort, identificationResponse.Password);
            authenticationRequest.Write(_writer);
            _writer.Flush();
            if (!_syncer.WaitOne(_timeout))
            {
                return false;
            }

            var authenticationResponse = new AuthenticationResponseModel(_lastDataPacket);
            authenticationResponse.ProcessData();
            return authenticationResponse.IsSuccessful;
        }

        /// <summary>
        /// On timeout it returns the model's constructor defaults rather than null.
        /// </summary>
        private XTL302NetworkParametersModel GetIP()
        {
            var request = new GetIPRequestModel();
            request.Write(_writer);
            _writer.Flush();
            if (!_syncer.WaitOne(_timeout))
            {
                return new XTL302NetworkParametersModel();
            }

            var response = new GetIPResponseModel(_lastDataPacket);
            response.ProcessData();

            return new XTL302NetworkParametersModel()
            {
                Ip = response.IP,
                Mask = response.Mask,
                Gateway = response.Gateway,
                Port = response.Port
            };
        }

        /// <summary>
        /// True only if the device acknowledges the change; false on timeout.
        /// </summary>
        private bool SetIP(XTL302NetworkParametersModel parameters)
        {
            var request = new SetIPRequestModel(parameters.Ip, parameters.Mask, parameters.Gateway, parameters.Port);
            request.Write(_writer);
            _writer.Flush();
            if (!_syncer.WaitOne(_timeout))
            {
                return false;
            }

            var response = new SetParametersResponseModel(_lastDataPacket);
            response.ProcessData();

            return response.IsSuccessful;
        }

        /// <summary>
        /// On timeout it returns the constructor defaults, so callers cannot tell a timeout from a
        /// device holding those values.
        /// </summary>
        private XTL302ScannerParametersModel GetParameters()
        {
            var request = new GetParametersRequestModel();
            request.Write(_writer);
            _writer.Flush();
            if (!_syncer.WaitOne(_timeout))
            {
                return new XTL302ScannerParametersModel();
            }

            var response = new GetParametersResponseModel(_lastDataPacket);
            response.ProcessData();

            return new XTL302ScannerParametersModel()
            { 
                StartAngle = response.StartAngle,
                EndAngle = response.EndAngle,
                PointsPerDegree = response.PointsPerDegree,
                RotateSpeed = response.RotateSpeed,
                EnableIntensity = response.EnableIntensity
            };
        }

        /// <summary>
        /// True only if the device acknowledges the settings; false on timeout.
        /// </summary>
        private bool SetParameters(XTL302ScannerParametersModel parameters)
        {
            var request = new SetParametersRequestModel(parameters.StartAngle, parameters.EndAngle, parameters.PointsPerDegree, parameters.RotateSpeed, parameters.EnableIntensity);
            request.Write(_writer);
            _writer.Flush();
            if (!_syncer.WaitOne(_timeout))
            {
                return false;
            }

            var response = new SetParametersResponseModel(_lastDataPacket);
            response.ProcessData();

            return response.IsSuccessful;
        }

        /// <summary>
        /// Succeeds only when the response reports the requested state, so a reply with any other
        /// state counts as failure.
        /// </summary>
        private bool SetState(DeviceState state)
        {
            var request = new StateRequestModel(state);
            request.Write(_writer);
            _writer.Flush();
            if (!_syncer.WaitOne(_timeout))
            {
                return false;
            }

            var response = new StateResponseModel(_lastDataPacket);
            response.ProcessData();

            return response.State == state;
        }

        /// <summary>
        /// Parses one stream packet. Bytes 0-1 are a little-endian frame index and byte 2 is the
        /// point count. Each point then has a little-endian UInt16 distance divided by 10 and, with
        /// intensity enabled, a UInt16 intensity divided by 100, making 4 bytes per point instead
        /// of 2.
        /// </summary>
        private void HandlePoints(byte[] data, bool enableIntensity = true)
        {
            if (!_isstarted)
                return;

            var frameIndex = BinaryPrimitives.ReadUInt16LittleEndian(data.Take(2).ToArray());
            // Until a frame index 0 arrives, packets from the middle of a sweep are ignored, so
            // the first published frame is complete.
            if (frameIndex > 0 && _isInitialFrame)
            { 
                return;
            }

            var currenttime = DateTime.Now;
            // Index 0 closes the previous sweep and restarts the working frame and azimuth.
            if (frameIndex == 0)
            {
                if (_isInitialFrame)
                {
                    _starttime = currenttime;
                    _isInitialFrame = false;
                }
                else
                {
                    // A copy is published so the working frame can be reset and reused below
                    // without altering what subscribers hold.
                    var newFrame = (XTL302ScannerFrameModel)_currentFrame.Clone();
                    lock (_syncLocker)
                    {
                        // For example, a start time of 10.00 s and a current time of 10.25 s give
                        // a Timestamp of 0.25.
                        newFrame.LaserScanerFrame.Timestamp = (currenttime - _starttime).TotalSeconds;
                    }
                    CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs(NetworkDataReceivedEventArgs.DataTypeEnum.dtANY, newFrame));
                }

                _currentFrame.LaserScanerFrame = new LaserScannerFrameModel();
                // The published copy owns a separate RawPoints collection, so clearing here leaves
                // it intact.
                _currentFrame.RawPoints.Clear();
                _lastAngle = _deviceParameters.StartAngle;
            }

            var pointscount = data[2];
            for (var i = 0; i < pointscount; i++)
            {
                var distance = 0f;
                var intensity = 0f;

                if (enableIntensity)
                {
                    // For example, bytes 0xD2 0x04 read as 1234, giving a distance of 123.4.
                    distance = BinaryPrimitives.ReadUInt16LittleEndian(data.Skip(3 + 4 * i).Take(2).ToArray()) / 10f;
                    intensity = BinaryPrimitives.ReadUInt16LittleEndian(data.Skip(3 + 4 * i + 2).Take(2).ToArray()) / 100f;
                }
                else
                {
                    distance = BinaryPrimitives.ReadUInt16LittleEndian(data.Skip(3 + 2 * i).Take(2).ToArray()) / 10f;
                }

                _currentFrame.RawPoints.Add(new RawPointModel()
                {
                    Azimuth = _lastAngle,
                    Distance = distance,
                    Intensity = intensity
                });

                // Azimuth is shifted by 45 degrees before the polar-to-Cartesian conversion, so
                // azimuth 45 maps to +X and 135 to +Y; distance 100 at azimuth 135 gives x≈0,
                // y=100.
                var angle = (_lastAngle - 45) * Math.PI / 180;
                var x = distance * Math.Cos(angle);
                var y = distance * Math.Sin(angle);

                // Intensity is clamped to 255 before the byte cast so larger values do not wrap.
                _currentFrame.LaserScanerFrame.Lines[0].Add(new Point3D<double>()
                {
                    X = x,
                    Y = y,
                    Z = 0,
                    Intensity = (byte)Math.Min(intensity, 255),
                });

                // Each point advances the azimuth by one step, for example 0.2 degrees at 5 points
                // per degree.
                _lastAngle += _angleStep;
            }
        }
        #endregion
    }
}
