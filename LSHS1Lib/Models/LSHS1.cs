using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Contracts;
using LSHS1Lib.Sdk;

namespace LSHS1Lib.Models
{
    /// <summary>
    /// Работа с датчиком LSHS1
    /// </summary>
    public class LSHS1 : AbstractNetworkClient
    {
        /// <summary>
        /// Порт MSOP
        /// </summary>
        private const ushort RemoteMsopPort = 2369;

        /// <summary>
        /// The local defaults are the reverse of the remote ports: MSOP is local 2368 and remote
        /// 2369.
        /// </summary>
        private ushort _localMsopPort = 2368;

        /// <summary>
        /// Локальный порт MSOP. Если задан, то перезаписывается
        /// </summary>
        public ushort LocalMsopPort
        {
            get { return _localMsopPort; }
            set
            {
                _localMsopPort = value;
                OnPropertyChanged(nameof(LocalMsopPort));
            }
        }

        /// <summary>
        /// Порт DIFOP
        /// </summary>
        private const ushort RemoteDifopPort = 2368;

        private ushort _localDifopPort = 2369;

        /// <summary>
        /// Локальный порт DIFOP. Если задан, то перезаписывается
        /// </summary>
        public ushort LocalDifopPort 
        {
            get { return _localDifopPort; }
            set
            {
                _localDifopPort = value;
                OnPropertyChanged(nameof(LocalDifopPort));
            }
        }

        /// <summary>
        /// Таймаут взаимодействия датчика
        /// </summary>
        private const ushort DefaultTimeout = 5_000;

        /// <summary>
        /// Буфер получения данных
        /// </summary>
        private const int ReceivedBufferSize = 1206;

        /// <summary>
        /// UDP-клиент данных
        /// </summary>
        private UdpClient _msopClient;

        /// <summary>
        /// UDP-клиент управления
        /// </summary>
        private UdpClient _difopClient;

        /// <summary>
        /// Время начала захвата
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Признак начального кадра
        /// </summary>
        private bool _isInitialFrame;

        /// <summary>
        /// Предыдущее значение азимута
        /// </summary>
        private double _lastAngle;

        /// <summary>
        /// Параметры устройства
        /// </summary>
        private LSHS1ScannerParametersModel _deviceParameters;

        /// <summary>
        /// Признак запроса обновления параметров сканирования
        /// </summary>
        private bool _isScanParametersUpdateRequired;

        /// <summary>
        /// Блокировщик для управляющих команд
        /// </summary>
        private object _locker;

        /// <summary>
        /// Управление потоком
        /// </summary>
        private AutoResetEvent _syncer;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="localMsopPort">Локальный порт MSOP</param>
        /// <param name="localDifopPort">Локальный порт DIFOP</param>
        /// <param name="remoteHost">Удаленный хост</param>
        public LSHS1(ushort localMsopPort, ushort localDifopPort, string remoteHost, ushort timeout = 0)
        {
            Name = nameof(LSHS1);
            RemoteHost = remoteHost;
            LocalMsopPort = localMsopPort;
            LocalDifopPort = localDifopPort;
            // A timeout of 0 selects the 5000 ms default.
            Timeout = timeout != 0 ? timeout : DefaultTimeout;

            _deviceParameters = new LSHS1ScannerParametersModel();
            _locker = new object();
            _syncer = new AutoResetEvent(false);
            IsInitialized = true;
        }

        public override bool GetActionParameters(ref object[] parameters)
        {
            bool isSuccess = true;
            // This hands out the live parameters object, not a copy. Later DIFOP parses change
            // what the caller holds.
            lock (_locker)
            {
                parameters = new object[]
                {
                    _deviceParameters
                };
            }
            return isSuccess;
        }

        public override bool SetActionParameters(params object[] args)
        {
            bool isSuccess = true;
            if (args != null)
            {
                foreach (var param in args)
                {
                    if (param is LSHS1ScannerParametersModel parameter)
                    {
                        // Each parameters object blocks in SetParameters until the next control
                        // packet has been parsed, at most Timeout; none makes the result false.
                        isSuccess &= SetParameters(parameter);
                    }
                }
            }
            base.SetActionParameters(args);
            return isSuccess;
        }

        public override bool Connect()
        {
            bool isSuccess = true;
            if (!CanConnect)
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", Name));
                isSuccess = false;
            }
            if (isSuccess)
            {
                IsConnecting = true;
                if (isSuccess)
                {
                    try
                    {
                        _msopClient = new UdpClient(LocalMsopPort);
                        // The receive timeout is in milliseconds. A timeout throws on the receive
                        // threads; it ends the data loop, while the control loop keeps listening.
                        _msopClient.Client.ReceiveTimeout = Timeout;
                        _msopClient.Connect(RemoteHost, RemoteMsopPort);

                        _difopClient = new UdpClient(LocalDifopPort);
                        _difopClient.Client.ReceiveTimeout = Timeout;
                        _difopClient.Connect(RemoteHost, RemoteDifopPort);
                        
                        // This flag must be set before the DIFOP loop starts, or the first control
                        // packet would be ignored and the parameters would never become valid.
                        _isScanParametersUpdateRequired = true;
                        // IsConnected must be true before the task starts, because ProcessDifop
                        // only loops while it is true.
                        IsConnected = true;
                        Task.Run(() => ProcessDifop());

                        if (!_syncer.WaitOne(Timeout)) throw new TimeoutException();
                    }
                    catch (Exception exception)
                    {
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", Name, exception.Message));
                        isSuccess = false;
                        // Releases the ports bound above, so the next Connect can bind them.
                        Disconnect();
                        IsConnected = false;
                    }
                }
                IsConnecting = false;
            }
            if (isSuccess)
            {
                isSuccess = base.Connect();
            }
            return isSuccess;
        }

        public override bool StartAction()
        {
            bool isSuccess = true;
            if (isSuccess)
            {
                isSuccess = base.StartAction();
            }
            if (isSuccess)
            {
                // These values are reset on every start so the first point cannot close a frame
                // and the timestamp origin is taken anew.
                _isInitialFrame = true;
                _lastAngle = double.MinValue;

                Task.Run(() => ProcessMsop());

                if (!isSuccess)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
                }
            }
            return isSuccess;
        }

        public override bool StopAction()
        {
            bool isSuccess = true;
            // Stopping when not started does nothing and still reports success.
            if (!_isstarted) return isSuccess;
            base.StopAction();
            return isSuccess;
        }

        public override bool Disconnect()
        {
            bool isSuccess = true;

            if (_isconnected)
            {
                // Capture is stopped before the sockets are closed, under the same lock used for
                // parameter access.
                StopAction();

                lock (_locker)
                {
                    _msopClient.Close();
                    _difopClient.Close();
                }
            }
            base.Disconnect();
            return isSuccess;
        }

        public override void Dispose()
        {
            // Disconnect runs before the clients are disposed, so the sockets are already closed
            // when Dispose is reached.
            Disconnect();
            if (_msopClient != null) _msopClient.Dispose();
            if (_difopClient != null) _difopClient.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Захват данных (цикл)
        /// </summary>
        private void ProcessMsop()
        {
            List<byte> bytesList = new List<byte>();
            var frame = new Models.LSHS1ScannerFrameModel();
            while (IsStarted)
            {
                var endPoint = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    var receiveBytes = _msopClient.Receive(ref endPoint);
                    bytesList.AddRange(receiveBytes);

                    // Datagrams are appended until exactly 1206 bytes are held. Any overrun drops
                    // everything gathered and waits for the next packet.
                    if (bytesList.Count > ReceivedBufferSize)
                    {
                        bytesList.Clear();
                        continue;
                    }
                    if (bytesList.Count != ReceivedBufferSize) continue;
                    // A 1206-byte packet is read as 172 blocks of 7 bytes (i = 0, 7, ..., 1197).
                    // The last block ends at byte 1203, so bytes 1204 and 1205 are not read as
                    // points.
                    for (int i = 0; i <= 1197; i += 7)
                    {
                        // A first byte of 0xFF marks an empty block and is skipped.
                        if (bytesList[i] == 0xFF)
                            continue;

                        byte VAngle = (byte)(bytesList[i] & 0x0F);
                        // Only the low nibble is the vertical angle, and only angle 0 is kept.
                        // Because of this, va_rad is always 0 and Z is always 0 below.
                        if (VAngle != 0x00)
                            // Не обнаружили нулевой вертикальный угол, отбрасываем
                            continue;

                        // Azimuth - 0.01 градуса 
                        var Azimuth = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { bytesList[i + 1], bytesList[i + 2] }) / 100f;

                        // The azimuth dropping below the previous one means the head has wrapped
                        // past 0°, which closes the frame. _lastAngle starts at double.MinValue,
                        // so the first point after start never closes a frame.
                        if (Azimuth < _lastAngle)
                        {
                            // фиксируем время получения его
                            var currentTime = DateTime.Now;

                            // The first wrap after start becomes time zero, so frame timestamps
                            // are seconds since the first complete turn began.
                            // The points before it are only part of a turn and are dropped.
                            if (_isInitialFrame)
                            {
                                _startTime = currentTime;
                                _isInitialFrame = false;
                                frame.RawPoints.Clear();
                            }

                            // The clone is sent so the receiver never sees the next frame's points
                            // being added to it. No event is raised for an empty frame.
                            if (frame.RawPoints.Any())
                            {
                                // берём фрейм, клонируем его, дальше работу ведём уже не с ним, отправляем его во вне
                                var frameClone = frame.Clone();

                                CallDataReceivedEvent(this, new Contracts.NetworkDataReceivedEventArgs(Contracts.NetworkDataReceivedEventArgs.DataTypeEnum.dtANY, frameClone));
                            }

                            frame = new LSHS1ScannerFrameModel
                            {
                                LaserScanerFrame = new Contracts.Models.LaserScannerFrameModel
                                {
                                    Timestamp = (currentTime - _startTime).TotalSeconds,
                                }
                            };
                            frame.RawPoints.Clear();
                        }

                        ushort wholeDistance = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { bytesList[i + 3], bytesList[i + 4] });
                        // дистанция
                        float Distance = wholeDistance + bytesList[i + 5] / 256f;
                        // интенсивность
                        byte Intensity = bytesList[i + 6];
                        frame.RawPoints.Add(new RawPointModel
                        {
                            VAngle = VAngle,
                            Azimuth = Azimuth,
                            Distance = Distance,
                            Intensity = Intensity
                        });

                        // Вертикальная зависимость
                        double va_rad = VAngle * Math.PI / 180d;
                        // Горизональная зависимость
                        double ha_rad = Azimuth * Math.PI / 180d;
                        double Xt = Distance * Math.Cos(ha_rad) * Math.Cos(va_rad);
                        double Yt = Distance * Math.Sin(ha_rad) * Math.Cos(va_rad);
                        double Zt = Distance * Math.Sin(va_rad);
                        frame.LaserScanerFrame.Lines[0].Add(new Contracts.Tools.MathTools.Point3D<double>
                        {
                            X = Xt,
                            Y = Yt,
                            Z = Zt,
                            Intensity = (byte)Math.Min(Intensity, (short)255)
                        });

                        // фиксируем последний занчение по абсолютному азимуту
                        _lastAngle = Azimuth;
                    }
                    // The buffer is cleared after every full packet so the next one starts at
                    // offset 0.
                    bytesList.Clear();
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка получения данных кадра: {1}.", Name, ex.Message));
                    break;
                }
            }
        }

        /// <summary>
        /// Получение специальных данных, сопровожжающих основные данные
        /// </summary>
        private void ProcessDifop()
        {
            // Формируем буфер для сбора пакетов
            List<byte> bytesList = new List<byte>();

            while (IsConnected)
            {
                // Слушаем интерфейс
                var endPoint = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // Пакет пришел
                    var receiveBytes = _difopClient.Receive(ref endPoint);
                    // ReceivedBufferSize: 1206 количесво байт, которое мы ждем
                    // вычитываем в буфер
                    bytesList.AddRange(receiveBytes);

                    // Если пакет не пришел или он не обновился, снова слушаем интерфейс
                    if (bytesList.Count > ReceivedBufferSize)
                    {
                        bytesList.Clear();
                        continue;
                    }
                    if (bytesList.Count != ReceivedBufferSize) continue;
                    // Full control packets are ignored unless a parameter read is pending. This
                    // keeps _deviceParameters from changing under readers between requests.
                    if (!_isScanParametersUpdateRequired) continue;

                    // Нам сказали, что парамерты могут обновляться, нам пришел правильный пакет
                    // Данный пакет содержит в себе лишь нужный Sdk.GetParametersHeader 
                    // 8 байт
                    if (bytesList.Take(Sdk.Sdk.GetParametersHeader.Length).SequenceEqual(Sdk.Sdk.GetParametersHeader))
                    {
                        // Говорим, что можем парасить
                        var data = bytesList.Skip(Sdk.Sdk.GetParametersHeader.Length).ToArray();
                        // The 8 header bytes are removed, so Parse sees offsets relative to the
                        // payload.
                        _deviceParameters.Parse(data);
                        _isScanParametersUpdateRequired = false;
                        // This wakes a caller blocked in SetParameters once fresh parameters have
                        // been parsed.
                        _syncer.Set();
                    }
                    // A packet with a different header is discarded as well.
                    bytesList.Clear();
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    // No control packet within Timeout: the loop keeps listening while connected,
                    // so later parameter writes still get their answer.
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка получения данных устройства: {1}.", Name, ex.Message));
                    break;
                }
            }
        }

        /// <summary>
        /// Отправка параметров на сканер
        /// </summary>
        /// <param name="parameters"></param>
        private bool SetParameters(LSHS1ScannerParametersModel parameters)
        {
            // Буфер для формата установки параметров
            byte[] bytesToSend = new byte[ReceivedBufferSize];
            // Layout: header at 0–7, speed at 8–9, device IP at 10–13, host IP at 14–17, MAC at
            // 18–23, MSOP port at 24–25, and DIFOP port at 26–27.
            int i_byte = 0;
            // Передаваемый пакет параметров должен содержать в себе
            // уникальный байт - дейтаграмма 
            // 8 байт установки сканера 
            foreach (var item in Sdk.Sdk.SetParametersHeader) bytesToSend[i_byte++] = item;
            
            // параметр RotateSpeed x15 - скорость вращения
            byte[] rotateSpeedBytes = new byte[2];
            // The speed is scaled by 15, the inverse of the /15 in Parse. For example, 30 becomes
            // 450.
            BinaryPrimitives.WriteUInt16BigEndian(rotateSpeedBytes, (ushort)(parameters.RotateSpeed * 15));
            foreach (var item in rotateSpeedBytes) bytesToSend[i_byte++] = item;   // количество оборотов
            
            // получаем адрес
            // An IP that fails to parse or is no IPv4 is refused (FormatException), not written as zero bytes.
            byte[] remoteIpBytes = Contracts.Tools.NetworkTools.IPv4Bytes(parameters.RemoteIP);
            foreach (var item in remoteIpBytes) bytesToSend[i_byte++] = item;   // IP адрес сканера
            byte[] localIpBytes = Contracts.Tools.NetworkTools.IPv4Bytes(parameters.LocalIP);
            
            foreach (var item in localIpBytes) bytesToSend[i_byte++] = item;    // IP сервера получения данных

            // Загоняем паркеты адреса в буфер
            foreach (var item in parameters.MacAddress) bytesToSend[i_byte++] = item;   // MAC adress
            // порт приёма данных
            byte[] portMsopBytes = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(portMsopBytes, parameters.PortMsop);
            foreach (var item in portMsopBytes) bytesToSend[i_byte++] = item;   // порт приёма данных
            // порт получения управляющих данных
            byte[] portDifopBytes = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(portDifopBytes, parameters.PortDifop);
            foreach (var item in portDifopBytes) bytesToSend[i_byte++] = item;

            i_byte = 46;
            byte[] rotationBytes = new byte[2];
            // True is encoded as 0, matching Parse.
            BinaryPrimitives.WriteUInt16BigEndian(rotationBytes, (ushort)(parameters.IsRotate ? 0x00 : 0x01));
            foreach (var item in rotationBytes) bytesToSend[i_byte++] = item; // начало вращения

            i_byte = 50;
            byte[] packetSentBytes = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(packetSentBytes, (ushort)(parameters.IsDevicePacketSent ? 0x00 : 0x01));
            foreach (var item in packetSentBytes) bytesToSend[i_byte++] = item; // прием пакетов

            // The two-byte tail fills the last bytes of the 1206-byte buffer.
            i_byte = 1204;
            foreach (var item in Sdk.Sdk.GetSetParametersTail) bytesToSend[i_byte++] = item;

            _difopClient.Send(bytesToSend, bytesToSend.Length);
            // A signal left from an earlier read that came too late is cleared first.
            _syncer.Reset();
            _isScanParametersUpdateRequired = true;
            // This waits at most Timeout until ProcessDifop parses a control packet.
            return _syncer.WaitOne(Timeout);
        }
    }
}
