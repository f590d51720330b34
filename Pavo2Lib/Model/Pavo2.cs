/*
 * Drives a Pavo2 laser scanner over one TCP connection. Connect opens the socket and wraps its
 * stream in a writer and reader. StartAction switches capture on and runs Process on a pool task,
 * which reads frame packets, converts them to polar and Cartesian points, and raises each frame as
 * a data event. Parameters are read by request/reply exchanges. They are set by unlocking the
 * device, writing, relocking and reading the value back. Frames and replies share one reader, so
 * exchanges made while capture may be running hold _locker, which the frame loop takes on each
 * iteration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Contracts;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using Pavo2Lib.Models;
using Pavo2Lib.Sdk;

namespace Pavo2Lib.Model
{
    /// <summary>
    /// Реализует подключение к лазерному сканеру Pavo2 и полуение кадров
    /// </summary>
    public class Pavo2 : AbstractNetworkClient
    {
        /// <summary>
        /// Таймаут подключения сокета по умолчнию
        /// </summary>
        private const UInt16 DefaultTimeout = 5000;
        /// <summary>
        /// Сокет подключения
        /// </summary>
        private TcpClient _client;

            
        /// <summary>
        /// Время запуска потока получения кадров
        /// </summary>
        private DateTime _starttime;

        /// <summary>
        /// Флаг получения начального кадра
        /// </summary>
        private bool _isInitialFrame;


        /// <summary>
        /// Потоки для сокета
        /// </summary>
        private NetworkStream? _stream;
        /// <summary>
        /// Writer and reader both wrap _stream and are created in Connect. They are null until
        /// then, so every Get and Set method needs a successful Connect first.
        /// </summary>
        private BinaryWriter? _writer;
        private BinaryReader? _reader;


        /// <summary>
        /// Обьекты блокировки
        /// </summary>
        private Object? _locker;
        /// <summary>
        /// Guards only _isInitialFrame and _starttime, so SetSyncFrame never waits on a socket
        /// read. The frame loop takes this lock inside _locker, and no shown code takes them in the
        /// reverse order.
        /// </summary>
        private Object? _syncLocker;

        /// <summary>
        /// Инициализация
        /// </summary>
        public Pavo2(string remotehost, int remoteport, UInt16 timeout = 0)
            : base()
        {
            this._locker = new Object();
            this._syncLocker = new Object();
            this.Name = "PAVO2";
            this.RemoteHost = remotehost;
            this.RemotePort = remoteport;


            // Zero means the timeout was not given, so Pavo2(host, port) gets 5000 while
            // Pavo2(host, port, 2000) keeps 2000. The value later becomes the socket's receive
            // timeout in milliseconds.
            this.Timeout = timeout == 0 ? DefaultTimeout : timeout;

            // Construction opens nothing, and Connect must still run before any exchange.
            IsInitialized = true;
        }

        /// <inheritdoc/>
        public override bool GetActionParameters(ref object[] parameters)
        {
            bool isok = true;


            // The exchange holds the frame loop's lock, so a running capture does not read the
            // replies as frames.
            lock (_locker)
            {
                // Each Get call is its own request and reply, made one after another on the
                // stream. The angle range comes back in one reply and is split into start and end.
                var scanner_prm = new Pavo2ScannerParametersModel();
                scanner_prm.RotateSpeed = GetMotorSpeed();
                scanner_prm.AngleResolution = GetAngleResolution();

                var angle = GetAngleRange();
                scanner_prm.StartAngle = angle.Item1;
                scanner_prm.EndAngle = angle.Item2;
                scanner_prm.IsOutdoor = GetOutdoorStrengthenState();
                scanner_prm.IsEcho = GetEchoState();
                scanner_prm.IsIntensity = GetIntensityState();

                var n_prm = new Pavo2NetworkParametersModel();
                n_prm.Ip = GetIP();
                n_prm.Port = GetPort();

                // Scanner parameters come first and network parameters second. SetActionParameters
                // dispatches by type, so this array can be passed back as it is.
                parameters = new object[] { scanner_prm, n_prm };
            }

            return isok;
        }

        /// <inheritdoc/>
        public override bool SetActionParameters(params object?[]? args)
        {
            bool isok = true;
            // As in GetActionParameters, the writes and read-backs hold the frame loop's lock.
            lock (_locker)
            {
                if (args != null)
                {
                    // Arguments of any other type, and a null array, are skipped. The first
                    // failure raises an error event and ends the loop, so later arguments are not
                    // applied.
                    foreach (var arg in args)
                    {
                        if (arg is Pavo2ScannerParametersModel) //установка параметров управления сканером
                        {
                            // Applies speed, resolution, range, outdoor, echo and intensity in
                            // that order, and stops at the first value the device does not read
                            // back.
                            isok = SetScanParameters((Pavo2ScannerParametersModel)arg);
                            if (!isok)
                            {
                                CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("{0}: Ошибка установки параметров сканирования.", Name));
                                break;
                            }
                        }
                        else if (arg is Pavo2NetworkParametersModel) //установка параметров сети устройства
                        {
                            isok = SetNetworkParameters((Pavo2NetworkParametersModel)arg);
                            if (!isok)
                            {
                                CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("{0}: Ошибка установки сетевыхпараметров.", Name));
                                break;
                            }
                        }
                    }
                }
            }
            // Runs after the lock is released and whatever isok holds, so the base class sees the
            // arguments even when applying them failed.
            base.SetActionParameters(args);

            return isok;
        }

        /// <inheritdoc/>
        public override bool Connect()
        {
            bool isok = true;

            #region check connecting
            // When connecting is not allowed, only an error event is raised and the base Connect
            // is not called.
            if (CanConnect)
            {
                IsConnecting = true; //начали подключение
                if (isok)
                {
                    try
                    {
                        _client = new TcpClient();
                        // ReceiveTimeout bounds each later blocking read on this socket. If the
                        // device sends nothing for Timeout milliseconds, the read throws, which
                        // ends the frame loop or leaves a Get exchange. It does not bound Connect
                        // itself.
                        _client.ReceiveTimeout = Timeout;  //таймаут на время подключения
                        _client.Connect(RemoteHost, RemotePort);

                        // Requests, replies and frame packets all travel over this one stream.
                        _stream = _client.GetStream();
                        _writer = new(_stream);
                        _reader = new(_stream);
                        IsConnected = true;
                    }
                    catch (Exception ex)
                    {
                        CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", Name, ex.Message));
                        isok = false;
                        IsConnected = false;
                    }//catch
                }
                IsConnecting = false; //закончили подключение
            }
            else
            {
                CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", Name));
                isok = false;
            }//if
            #endregion

            if (isok)
            {
                isok = base.Connect();
            }

            return isok;
        }

        /// <inheritdoc/>
        public override bool StartAction()
        {
            var isok = true;

            #region commands
            if (isok)
            {
                // The base StartAction runs first. If it fails, capture is not touched and an
                // error event is raised instead.
                isok = base.StartAction();
            }
            #endregion

            if (isok)
            {
                // Set before capture starts, so the first valid frame becomes the timestamp origin
                // with timestamp 0.
                _isInitialFrame = true;

                // Runs before the loop exists, so no frame read can take its replies. If the
                // device does not confirm capture, no loop is started, while isok still holds the
                // base result.
                if (SetCaptureState(true))
                {
                    // Nothing waits on this task. It runs until IsStarted is false or a read
                    // throws.
                    Task.Run(() => Process());
                }
            }
            else
            {
                CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
            }

            return isok;
        }

        /// <inheritdoc/>
        public override bool StopAction()
        {
            var isok = true;
            // With nothing started, the method returns true without any exchange.
            if (!_isstarted)
            {
                return isok;
            }


            // Taking _locker waits until the loop's current iteration, including any frame read in
            // progress, has ended. Process checks IsStarted again right after taking this same
            // lock.
            lock(_locker)
            {
              
                base.StopAction();
            }

            // Capture is switched off only after the loop has let go of the reader, so this
            // exchange does not mix with frame data. A lost link fails the exchange: the stop then
            // reports false, and Disconnect still closes the streams.
            try
            {
                SetCaptureState(false);
            }
            catch (Exception ex)
            {
                CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("Scanner " + Name + ": " + ex.Message));
                isok = false;
            }

            return isok;
        }

        /// <inheritdoc/>
        public override bool Disconnect()
        {
            var isok = true;

            // When not connected, the streams are left alone and only the base Disconnect runs.
            // Either way the method returns true.
            if (_isconnected)
            {
                //останавливаем опрос
                StopAction();

                // Closing under _locker keeps a frame loop iteration from having its stream closed
                // in the middle of a read.
                lock (_locker)
                {
                    _stream.Close();
                    _writer.Close();
                    _reader.Close();
                    _client.Close();
                }
            }

            base.Disconnect();
            return isok;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The null-conditional covers an object whose Connect never ran, when _client is still
            // null.
            Disconnect();
            _client?.Dispose();
            base.Dispose();
        }


        /// <summary>
        /// Устанавливает флаг начального кадра
        /// </summary>
        public void SetSyncFrame()
        {
            // Waits at most for the current frame's conversion, not for a socket read. The next
            // valid frame then resets _starttime, so its timestamp is 0.
            lock (_syncLocker)
            {
                _isInitialFrame = true;
            }
        }

        #region private methods

        /// <summary>
        /// Заолучение и обработка кадров сканера
        /// </summary>
        private void Process()
        {
            // Any exception, such as a read timeout or a closed stream, ends the loop with one
            // error event, and the loop is not restarted.
            try
            {
                while (IsStarted)
                {
                    #region locker
                    // Held for the whole iteration: the blocking read, the conversion and the 5 ms
                    // pause. Command exchanges from other threads fit only between iterations.
                    lock (_locker)
                    {
                        // StopAction may have run while this thread waited for the lock. Without
                        // this check, one more read would take the replies to the capture-off
                        // exchange.
                        if (!IsStarted)
                        {
                            return;
                        }

                        Stopwatch measurement = new Stopwatch();
                        measurement.Start();


                        var frame = new GetFrameResponseModel();

                        frame.Read(_reader);

                        // Packets that fail validation are dropped without an event, and the loop
                        // goes on to the next read.
                        if (frame.IsValidData)
                        {
                            // Held during parsing and conversion, so SetSyncFrame cannot move the
                            // origin between the flag check and the timestamp.
                            lock (_syncLocker)
                            {


                                var now = DateTime.Now;
                                frame.ProcessData(); //парсинг данных из кадра

                                if (_isInitialFrame)
                                {
                                    _starttime = now;
                                    _isInitialFrame = false;
                                }

                                var localFrame = new Pavo2ScannerFrameModel();

                                localFrame.LaserScanerFrame = new Contracts.Models.LaserScannerFrameModel();
                                localFrame.RawPoints.Clear();

                                // The device start angle is shifted back by 90 degrees, so a start
                                // angle of 90 becomes azimuth 0, which lands on the positive X
                                // axis.
                                var angle = frame.StartAngle - 90; //угол первой точки (смещение на 90 градусов)
                                var anglestep = frame.AngleResolution; //шаг точек

                                // Angles accumulate by the resolution step. With start 90 and step
                                // 0.08, the first points sit at 0, 0.08 and 0.16 degrees.
                                for (int i = 0, iTop = frame.Blocks.Count; i < iTop; i++)
                                {
                                    var intensity = frame.Blocks[i].Item1 / 2; //интенсивность в диапазоне [0;255]

                                    // Example: a block value of 500 gives 2 * 500 / 10 = 100.
                                    var distance = 2 * frame.Blocks[i].Item2 / 10.0F; //расстояние до точки[см]

                                    localFrame.RawPoints.Add(new RawPointModel()
                                    {
                                        Azimuth = angle,
                                        Distance = distance,
                                        Intensity = intensity
                                    });

                                    //перевод в декартову систему координат для отображения на графике
                                    var radangle = angle * Math.PI / 180.0;
                                    // At azimuth 0, a point at distance 100 lands at (100, 0). At
                                    // azimuth 90 it lands at about (0, 100).
                                    var x = distance * Math.Cos(radangle);
                                    var y = distance * Math.Sin(radangle);

                                    // Points go into the frame's first line. Intensity is capped
                                    // at 255 before the byte cast, so larger values saturate
                                    // instead of wrapping.
                                    localFrame.LaserScanerFrame.Lines[0].Add(new Point3D<double>()
                                        {
                                            X = x,
                                            Y = y,
                                            Z = 0,
                                            Intensity = (byte)Math.Min(intensity, 255)
                                        }
                                        );//добавляем в текущую линию в кадре

                                    angle += anglestep; //угол следующей точки
                                }

                                //создание и публикация кадра
                                var frameHandled =
                                    (Pavo2ScannerFrameModel)localFrame.Clone(); //чтобы не ссылаться на существующий экземпляр

                                // Set on the copy. With the origin at the first frame, a frame
                                // taken 2.5 s later gets 2.5.
                                frameHandled.LaserScanerFrame.Timestamp =
                                    (now - _starttime).TotalSeconds; //смещение в секундах от старта потока

                                // The event is raised on a pool task, so handlers do not run under
                                // either lock and cannot hold up the next read. Events from
                                // successive frames are not guaranteed to arrive in order.
                                Task.Run(() =>
                                    CallDataReceivedEvent(this,
                                        new NetworkDataReceivedEventArgs(
                                            NetworkDataReceivedEventArgs.DataTypeEnum.dtANY,
                                            frameHandled)));

                            }
                        }

                        measurement.Stop();

                        Thread.Sleep(5);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                CallErrorRaisedEvent(this, new Contracts.ErrorRaisedEventArgs("Scanner " + Name + ": " + ex.Message));
            }
        }


        #region Get device state
        /// <summary>
        /// Серийный
        /// </summary>
        private string GetSN()
        {
            // Every Get method has this shape. It writes the request and flushes so it leaves at
            // once, then reads packets until one carries this function's data flag.
            new GetSnRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetSnResponseModel();
            // Packets with a valid header but another flag, for example frames while capture is
            // on, are read and discarded. An invalid header ends the loop.
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            // Parses whatever packet was read last, matched or not. If it is shorter than 8 bytes,
            // the property keeps its default.
            reading.ProcessData();

            return reading.Serial;
        }

        /// <summary>
        /// IP адрес устройства
        /// </summary>
        private string GetIP()
        {
            new GetIpRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetIpResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.Ip;
        }

        /// <summary>
        /// Порт устройства
        /// </summary>
        private UInt16 GetPort()
        {
            new GetPortRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetPortResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.Port;
        }

        /// <summary>
        /// Состояние блокировкиустройства
        /// </summary>
        private bool GetLockState()
        {
            new GetLockStateRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetLockStateResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.IsLocked;
        }

        /// <summary>
        /// Состояние захвата данных
        /// </summary>
        private bool GetCaptureState()
        {
            new GetCaptureStateRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetCaptureStateResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.IsCaptured;
        }

        /// <summary>
        /// Скорость сканирования
        /// </summary>
        private int GetMotorSpeed()
        {
            new GetMotorSpeedRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetMotorSpeedResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.MotorSpeed;
        }

        /// <summary>
        ///  Угловое разрешение
        /// </summary>
        private double GetAngleResolution()
        {
            new GetAngleResolutionRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetAngleResolutionResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.AngleResolution;
        }

        /// <summary>
        /// Диапазон углов сканирования
        /// </summary>
        private Tuple<double, double> GetAngleRange()
        {
            new GetAngleRangeRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetAngleRangeResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            // Both angles come from one reply in hundredths of a degree, so raw 4000 and 32000
            // give 40 and 320.
            return new Tuple<double, double>(reading.StartAngle, reading.EndAngle);
        }

        /// <summary>
        /// Состояние рассчета интесивности
        /// </summary>
        private bool GetIntensityState()
        {
            new GetIntensityStateRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetIntensityStateResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.EnabledIntensity;
        }

        /// <summary>
        /// Состояние на улице или в помещении
        /// </summary>
        private bool GetOutdoorStrengthenState()
        {
            new GetOutdoorStrengthenStateRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetOutdoorStrengthenStateResponseModel();
            while (!reading.IsValidData)
            {
                // Unlike the other Get methods, a failed read here ends the loop instead of
                // throwing, and ProcessData still runs on the packet as it stands.
                try
                {
                    reading.Read(_reader);
                }
                catch
                {
                    break;
                }

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.EnabledOutdoorStrengthen;
        }

        /// <summary>
        /// Состояние дополнительного эхо
        /// </summary>
        private bool GetEchoState()
        {
            new GetEchoStateRequestModel().Write(_writer);
            _writer.Flush();


            var reading = new GetEchoStateResponseModel();
            while (!reading.IsValidData)
            {
                reading.Read(_reader);

                if (!reading.IsValidHeader)
                {
                    break;
                }
            }

            reading.ProcessData();

            return reading.EnabledEcho;
        }
        #endregion

        #region Set device state
        /// <summary>
        /// Установка состояния блокировки
        /// </summary>
        private bool SetLockState(bool state)
        {
            // No reply is awaited for the write itself. The result comes from a fresh GetLockState
            // read-back.
            new SetLockStateRequestModel(state).Write(_writer);
            _writer.Flush();

            return GetLockState() == state;
        }

        /// <summary>
        /// Установка состояния захвата
        /// </summary>
        private bool SetCaptureState(bool state)
        {
            // Every setter brackets its write with an unlock and a relock. The lock results are
            // not checked, and only the final read-back decides the return value, so each call
            // makes three read-back exchanges.
            SetLockState(false);
            new SetCaptureStateRequestModel(state).Write(_writer);

            _writer.Flush();

            SetLockState(true);
            return GetCaptureState() == state;
        }

        /// <summary>
        /// Установка скорости сканирования
        /// </summary>
        private bool SetMotorSpeed(int motorSpeed)
        {
            SetLockState(false);
            new SetMotorSpeedRequestModel(motorSpeed).Write(_writer);
            _writer.Flush();

            SetLockState(true);
            return GetMotorSpeed() == motorSpeed;
        }

        /// <summary>
        /// Установка углового разрешения
        /// </summary>
        private bool SetAngleResolution(double angleResolution)
        {
            SetLockState(false);
            new SetAngleResolutionRequestModel(angleResolution).Write(_writer);
            _writer.Flush();

            SetLockState(true);
            // Exact comparison against an integer reply divided by 100, so 0.08 matches a reply of
            // 8, while 0.085 matches no reply.
            return GetAngleResolution().CompareTo(angleResolution) == 0;
        }

        /// <summary>
        /// Установка диапазона углов
        /// </summary>
        private bool SetAngleRange(double startAngle, double endAngle)
        {
            SetLockState(false);
            new SetAngleRangeRequestModel(startAngle, endAngle).Write(_writer);
            _writer.Flush();

            SetLockState(true);

            var angles = GetAngleRange();
            // Math.Round rounds half to even, so a difference of 0.5 degree rounds to 0 and
            // passes, while 0.6 rounds to 1 and fails.
            return (Math.Round(angles.Item1 - startAngle) == 0) && (Math.Round(angles.Item2 - endAngle) == 0);
        }

        /// <summary>
        /// Установка состояния рассчета интенсивности
        /// </summary>
        private bool SetIntensityState(bool enabledIntensity)
        {
            SetLockState(false);
            new SetIntensityStateRequestModel(enabledIntensity).Write(_writer);
            _writer.Flush();

            SetLockState(true);

            return GetIntensityState() == enabledIntensity;
        }

        /// <summary>
        /// Установка состояния на улице или в помещении
        /// </summary>
        private bool SetOutdoorStrengthenState(bool enabledOutdoorStrengthen)
        {
            SetLockState(false);
            new SetOutdoorStrengthenStateRequestModel(enabledOutdoorStrengthen).Write(_writer);
            _writer.Flush();

            SetLockState(true);

            return GetOutdoorStrengthenState() == enabledOutdoorStrengthen;
        }

        /// <summary>
        /// Установка состояния дополнительного эхо
        /// </summary>
        private bool SetEchoState(bool enabledEcho)
        {
            SetLockState(false);
            new SetEchoStateRequestModel(enabledEcho).Write(_writer);
            _writer.Flush();

            SetLockState(true);

            return GetEchoState() == enabledEcho;
        }


        /// <summary>
        /// Установка IP адреса устройства
        /// </summary>
        private bool SetIP(string ip)
        {
            SetLockState(false);
            new SetIpRequestModel(ip).Write(_writer);
            _writer.Flush();

            SetLockState(true);

            return String.Compare(GetIP(), ip) == 0;
        }

        /// <summary>
        /// Установка порта устройства
        /// </summary>
        private bool SetPort(UInt16 port)
        {
            SetLockState(false);
            new SetPortRequestModel(port).Write(_writer);
            _writer.Flush();

            SetLockState(true);

            return GetPort() == port;
        }

        /// <summary>
        /// Установка параметров сканирвоания
        /// </summary>
        private bool SetScanParameters(Pavo2ScannerParametersModel parameters)
        {
            // Stops at the first setting that does not read back as requested. Settings applied
            // before it stay on the device.
            if (!SetMotorSpeed(parameters.RotateSpeed)) return false;
            if (!SetAngleResolution(parameters.AngleResolution)) return false;
            if (!SetAngleRange(parameters.StartAngle, parameters.EndAngle)) return false;
            if (!SetOutdoorStrengthenState(parameters.IsOutdoor)) return false;
            if (!SetEchoState(parameters.IsEcho)) return false;
            if (!SetIntensityState(parameters.IsIntensity)) return false;

            return true;
        }

        /// <summary>
        /// Установка параметров сети устройства
        /// </summary>
        private bool SetNetworkParameters(Pavo2NetworkParametersModel parameters)
        {
            if (!SetIP(parameters.Ip)) return false;
            if (!SetPort(parameters.Port)) return false;

            return true;
        }
        #endregion

        #endregion
    }
}
