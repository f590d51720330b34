/*
 * Drives the scanner over two TCP connections. Connect opens one socket on RemotePort, from which
 * Process reads frame packets, and a second on the fixed DFOP port. The Get and Set helpers use
 * that second connection: each sends a command packet and reads replies until one carries the
 * matching reply code. Once the base class accepts StartAction, Process runs on a worker task,
 * decoding each frame into Cartesian points and raising a cloned frame through the data event.
 * StopAction and Disconnect share _locker with Process, so capture is not stopped and streams are
 * not closed in the middle of a frame.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Contracts;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using ILSF13Lib.Models;

namespace ILSF13Lib.Models
{
    public class ILSF13 : AbstractNetworkClient
    {
        /// <summary>
        /// Milliseconds; used as the socket ReceiveTimeout when the constructor is given 0.
        /// </summary>
        private const ushort DefaultTimeout = 5000;

        /// <summary>
        /// Configuration traffic goes to this fixed port on the same host, separate from
        /// RemotePort.
        /// </summary>
        private const ushort DfopPort = 4002;

        // MSOP client
        private TcpClient _msopClient;

        // DFOP client
        private TcpClient _dfopClient;

        // Время старта сканирования
        private DateTime _starttime;

        // Флаг первого кадра
        private bool _isInitialFrame;

        private NetworkStream _msopStream;

        private BinaryWriter _msopWriter;

        private BinaryReader _msopReader;

        private NetworkStream _dfopStream;

        private BinaryWriter _dfopWriter;

        private BinaryReader _dfopReader;

        /// <summary>
        /// Serialises the capture loop with StopAction and Disconnect: each frame is read and
        /// published while this lock is held.
        /// </summary>
        private object _locker;

        // Буфер данных в потоке
        private List<byte> _buffer;

        public ILSF13(string remotehost, int remoteport, ushort timeout = 0)
        {
            _locker = new object();
            _buffer = new List<byte>();

            // Задать свойства, специфичные для данного сканера:
            Name = "ILS-F13";
            RemoteHost = remotehost;
            RemotePort = remoteport;
            // A timeout of 0 falls back to DefaultTimeout, 5000 ms.
            Timeout = timeout == 0 ? DefaultTimeout : timeout;
            IsInitialized = true;
        }

        /// <summary>
        /// Получить значения рабочих параметров от устройства.
        /// </summary>
        /// <param name="parameters">Значения рабочих параметров.</param>
        /// <returns>Успешность получения параметров.</returns>
        public override bool GetActionParameters(ref object[] parameters)
        {
            var isreceived = true;
            // Both queries run over the DFOP connection, so Connect must have succeeded first.
            // Each call blocks on replies until one matches or a header check fails.
            var scannerparameters = GetScannerConfig();
            var networkparameters = GetNetworkConfig();
            // SetActionParameters accepts these same two objects, matching them by type rather
            // than by position.
            parameters = new object[] { scannerparameters, networkparameters };
            return isreceived;
        }

        /// <summary>
        /// Отправить необходимые параметры в устройство.
        /// </summary>
        /// <param name="args">Параметры сканера.</param>
        /// <returns>Успешность установки параметров.</returns>
        public override bool SetActionParameters(params object[] args)
        {
            var isset = true;

            if (args != null)
            {
                // Each argument is tested against both model types. Arguments of other types are
                // not sent to the device but still reach the base call.
                foreach (var param in args)
                {
                    // Once any setting fails, isset stays false and no later argument is sent to
                    // the device.
                    if (isset)
                    {
                        var scannerparameters = param as ILSF13ScannerParametersModel;
                        if (scannerparameters != null)
                        {
                            isset = SetScannerConfig(scannerparameters);
                        }
                    }

                    if (isset)
                    {
                        var networkparametersmodel = param as ILSF13NetworkParametersModel;
                        if (networkparametersmodel != null)
                        {
                            isset = SetNetworkConfig(networkparametersmodel);
                        }
                    }
                }
            }

            // The base class receives all arguments, whatever the device reported.
            base.SetActionParameters(args);
            return isset;
        }

        /// <summary>
        /// Подключение к устройству.
        /// </summary>
        /// <returns>Успешность подключения.</returns>
        public override bool Connect()
        {
            var isconnected = true;

            if (this.CanConnect)
            {
                IsConnecting = true;
                // Установка соединения с MSOP-порта сканера.
                if (isconnected)
                {
                    try
                    {
                        // MSOP is opened first; if it fails, the DFOP client is never created.
                        _msopClient = new TcpClient();
                        // ReceiveTimeout is in milliseconds. A read blocked longer than this
                        // throws, which ends the capture loop in Process.
                        _msopClient.ReceiveTimeout = Timeout;
                        _msopClient.Connect(RemoteHost, RemotePort);
                        _msopStream = _msopClient.GetStream();
                        _msopWriter = new BinaryWriter(_msopStream);
                        _msopReader = new BinaryReader(_msopStream);
                        _dfopClient = new TcpClient();
                        _dfopClient.ReceiveTimeout = Timeout;
                        // Second connection to the same host on DfopPort, carrying the
                        // configuration commands.
                        _dfopClient.Connect(RemoteHost, DfopPort);
                        _dfopStream = _dfopClient.GetStream();
                        _dfopWriter = new BinaryWriter(_dfopStream);
                        _dfopReader = new BinaryReader(_dfopStream);

                        // IsConnected is set only after both connections and their reader and
                        // writer pairs exist.
                        IsConnected = true;
                    }
                    catch (Exception e)
                    {
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", Name, e.Message));

                        // Открытые до ошибки соединения закрываются: Disconnect их не закроет.
                        _msopClient?.Close();
                        _dfopClient?.Close();
                        isconnected = false;
                        IsConnected = false;
                    }
                }
                IsConnecting = false;
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", Name));

                isconnected = false;
            }
            // On any failure, a second error event follows the one already raised above, and
            // base.Connect is skipped.
            if (isconnected)
            {
                base.Connect();
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs(
                    "{0}: Ошибка установки первичных параметров.", Name));
            }
            return isconnected;
        }

        /// <summary>
        /// Запустить захват данных.
        /// </summary>
        /// <returns>Успешность запуска.</returns>
        public override bool StartAction()
        {
            var isstarted = true;

            // Установка общих настроек.
            // Если параметры установлены в сканер успешно, то сканер -> Configured.
            if (isstarted)
            {
                isstarted = base.StartAction();
            }

            // Если сканер настроен, то можно запускать захват данных.
            if (isstarted)
            {
                // Makes the first frame Process handles reset _starttime, so frame timestamps
                // count from zero on every capture run.
                _isInitialFrame = true;

                // Process runs on a thread-pool task and loops while IsStarted. The task is not
                // awaited, so its errors reach callers only through the error event.
                Task.Run(() => { Process(); });
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
            }
            return isstarted;
        }

        /// <summary>
        /// Остановить захват данных.
        /// </summary>
        /// <returns>Успешность остановки.</returns>
        public override bool StopAction()
        {
            var isstopped = true;

            // Stopping when capture is not running is a successful no-op.
            if (!_isstarted)
            {
                return isstopped;
            }

            // Taking the lock waits for the frame Process is reading or publishing. That can last
            // until a packet arrives or the receive timeout elapses.
            lock (_locker)
            {
                // Установить флаг: готов к захвату.
                base.StopAction();
            }
            return isstopped;
        }

        /// <summary>
        /// Отключиться от устройства.
        /// </summary>
        /// <returns>Успешность отключения.</returns>
        public override bool Disconnect()
        {
            var isdisconnected = true;

            // Streams are closed only when connected, after capture is stopped, and under the lock
            // so Process cannot be mid-read on them.
            if (_isconnected)
            {
                // StopAction itself takes the lock, so this waits for any frame in progress.
                StopAction();

                lock (_locker)
                {
                    _msopStream.Close();
                    _msopWriter.Close();
                    _msopReader.Close();
                    _msopClient.Close();

                    _dfopStream?.Close();
                    _dfopWriter?.Close();
                    _dfopReader?.Close();
                    _dfopClient?.Close();
                }
            }
            // The base disconnect runs even when no connection was open.
            base.Disconnect();
            return isdisconnected;
        }

        public override void Dispose()
        {
            Disconnect();
            if (_msopClient != null)
            {
                _msopClient.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Обработка полученных от сканера данных.
        /// </summary> 
        private void Process()
        {
            try
            {
                // IsStarted is checked again inside the lock because StopAction may have cleared
                // it while this thread waited.
                while (IsStarted)
                {
                    lock (_locker)
                    {
                        if (!IsStarted)
                        {
                            return;
                        }

                        var currenttime = DateTime.Now;
                        if (_isInitialFrame)
                        {
                            _starttime = currenttime;
                            _isInitialFrame = false;
                        }
                        // Seconds since the first frame of this run, taken from the local clock
                        // when the lock is acquired rather than from the packet.
                        var timestamp = (currenttime - _starttime).TotalSeconds;

                        var framepacket = new GetFrameResponseModel();
                        // Blocks on the MSOP socket for one full packet: header, command, length,
                        // payload, checksum and tail.
                        framepacket.Read(_msopReader);
                        // Packets with another reply code are dropped and the loop reads again.
                        if (!framepacket.IsValidCommand)
                        {
                            continue;
                        }
                        framepacket.ProcessData();

                        var scannerframe = new ILSF13ScannerFrameModel();


                        // Timestamp, in seconds from the start of the run, is attached to the new
                        // frame.
                        scannerframe.LaserScanerFrame = new LaserScannerFrameModel() { Timestamp = timestamp };

                        scannerframe.RawPoints.Clear();

                        foreach (var point in framepacket.Points)
                        {
                            var azimuth = point.Item1;
                            var distance = point.Item2;
                            // The frame reply as decoded carries no intensity, so a constant 255
                            // is stored.
                            scannerframe.RawPoints.Add(new RawPointModel { Azimuth = azimuth, Distance = distance, Intensity = 255 });

                            // Converts degrees to radians, then polar to Cartesian in the scan
                            // plane: azimuth 90 and distance 1000 give X ≈ 0, Y = 1000, Z = 0.
                            var azimuthrad = azimuth * Math.PI / 180;
                            scannerframe.LaserScanerFrame.Lines[0].Add(new Point3D<double>
                            {
                                X = distance * Math.Cos(azimuthrad),
                                Y = distance * Math.Sin(azimuthrad),
                                Z = 0,
                                Intensity = 255,
                            });
                        }


                        // Handlers receive a clone: a new frame with its own RawPoints collection
                        // holding the same point objects.
                        var frame = scannerframe.Clone();
                        CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs(NetworkDataReceivedEventArgs.DataTypeEnum.dtANY, frame));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a read timeout or a closed stream, ends the loop here.
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs(e.Message));
                // Захват прекращён: флаг сбрасывается, чтобы его можно было запустить снова.
                base.StopAction();
            }
        }

        private ILSF13ScannerParametersModel GetScannerConfig()
        {
            // Отправка команды.
            var getconfigcmd = new GetScannerConfigRequestModel();
            getconfigcmd.Write(_dfopWriter);

            // Прием ответа.
            var getconfigresp = new GetScannerConfigResponseModel();
            // Reads packets until one carries the configuration reply code. A packet with a bad
            // header ends the wait, and ProcessData then parses whatever payload the last packet
            // read left in Data.
            while (!getconfigresp.IsValidCommand)
            {
                getconfigresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!getconfigresp.IsValidHeader)
                {
                    break;
                }
            }

            getconfigresp.ProcessData();

            ushort rotatespeed = 0;
            if (getconfigresp.FrameInterval > 0)
            {
                // Integer division: an interval of 20 gives 1000 / 20 = 50, the inverse of
                // SetRotateSpeedRequestModel's conversion. An interval of 0 keeps 0 instead of
                // dividing by zero.
                rotatespeed = (ushort)(1000 / (getconfigresp.FrameInterval));
            }

            return new ILSF13ScannerParametersModel
            {
                RotateSpeed = rotatespeed,
                StartAngle = getconfigresp.StartAngle,
                StopAngle = getconfigresp.StopAngle
            };
        }

        private ILSF13NetworkParametersModel GetNetworkConfig()
        {
            // Отправка команды.
            var getconfigcmd = new GetNetworkConfigRequestModel();
            getconfigcmd.Write(_dfopWriter);

            // Прием ответа.
            var getconfigresp = new GetNetworkConfigResponseModel();
            while (!getconfigresp.IsValidCommand)
            {
                getconfigresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!getconfigresp.IsValidHeader)
                {
                    break;
                }
            }
            getconfigresp.ProcessData();

            return new ILSF13NetworkParametersModel
            {
                Ip = getconfigresp.IP,
                Port = getconfigresp.Port
            };
        }

        /// <summary>
        /// Установка текущих параметров в сканер.
        /// </summary>
        private bool SetScannerConfig(ILSF13ScannerParametersModel parameters)
        {
            var isset = true;

            if (isset)
            {
                // Rotation speed is sent first; the angle range is sent only if the scanner
                // accepted it.
                isset = SetRotateSpeed(parameters.RotateSpeed);
            }

            if (isset)
            {
                isset = SetAngleRange(parameters.StartAngle, parameters.StopAngle);
            }

            return isset;
        }

        private bool SetNetworkConfig(ILSF13NetworkParametersModel parameters)
        {
            var isset = true;

            if (isset)
            {
                // The IP is sent first; the port is sent only if the IP was accepted.
                isset = SetIP(parameters.Ip);
            }

            if (isset)
            {
                isset = SetPort(parameters.Port);
            }

            return isset;
        }

        /// <summary>
        /// Установить tcp-протокол.
        /// </summary>
        /// <returns>Успешность установки.</returns>
        private bool SetProtocolType()
        {
            var cmdsetprotocoltype = new SetProtocolTypeRequestModel();
            cmdsetprotocoltype.Write(_dfopWriter);

            // Ждем ответ от сканера.
            var protocolresp = new SetProtocolTypeResponseModel();
            while (!protocolresp.IsValidCommand)
            {
                protocolresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!protocolresp.IsValidHeader)
                {
                    break;
                }
            }

            // Success requires a reply payload whose first byte is 0. A missing or empty payload
            // counts as failure. The other Set helpers below apply the same rule.
            if (protocolresp == null || protocolresp.Data == null || !protocolresp.Data.Any() || protocolresp.Data[0] != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Установить режим обмена.
        /// </summary>
        /// <param name="isActive">Включен/выключен режим обмена.</param>
        /// <returns>Успешность установки.</returns>
        private bool SetExchangeMode(bool isActive = true)
        {
            // isActive true is encoded in the payload as byte 0x00.
            var cmdsetexchangemode = new SetExchangeModeRequestModel(isActive);
            cmdsetexchangemode.Write(_dfopWriter);

            // Ждем ответ от сканера.
            var exchangemoderesp = new SetExchangeModeResponseModel();
            while (!exchangemoderesp.IsValidCommand)
            {
                exchangemoderesp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!exchangemoderesp.IsValidHeader)
                {
                    break;
                }
            }

            if (exchangemoderesp == null ||
                exchangemoderesp.Data == null ||
                !exchangemoderesp.Data.Any() ||
                exchangemoderesp.Data[0] != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Установить скорость вращения.
        /// </summary>
        /// <param name="rotateSpeed">Скорость вращения (Гц).</param>
        /// <returns>Успешность установки.</returns>
        private bool SetRotateSpeed(ushort rotateSpeed)
        {
            // The request model converts speed to an interval of 1000 / speed before sending.
            var cmdsetrotatespeed = new SetRotateSpeedRequestModel(rotateSpeed);
            cmdsetrotatespeed.Write(_dfopWriter);

            // Ждем ответ от сканера.
            var rotatespeedresp = new SetRotateSpeedResponseModel();
            while (!rotatespeedresp.IsValidCommand)
            {
                rotatespeedresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!rotatespeedresp.IsValidHeader)
                {
                    break;
                }
            }

            if (rotatespeedresp == null || rotatespeedresp.Data == null || !rotatespeedresp.Data.Any() || rotatespeedresp.Data[0] != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Установить угловой диапазон сканирования.
        /// </summary>
        /// <param name="startAngle">Начальный угол.</param>
        /// <param name="stopAngle">Конечный угол.</param>
        /// <returns>Успешность установки.</returns>
        private bool SetAngleRange(float startAngle, float stopAngle)
        {
            // Angles are sent in hundredths of a degree as signed 16-bit values.
            var cmdsetrange = new SetAngleRangeRequestModel(startAngle, stopAngle);
            cmdsetrange.Write(_dfopWriter);

            // Ждем ответ от сканера.
            var rangeresp = new SetAngleRangeResponseModel();
            while (!rangeresp.IsValidCommand)
            {
                rangeresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!rangeresp.IsValidHeader)
                {
                    break;
                }
            }

            if (rangeresp == null || rangeresp.Data == null || !rangeresp.Data.Any() || rangeresp.Data[0] != 0)
            {
                return false;
            }

            return true;
        }

        private bool SetIP(string ip)
        {
            var cmdsetip = new SetIPRequestModel(ip);
            cmdsetip.Write(_dfopWriter);

            // Ждем ответ от сканера.
            var ipresp = new SetIPResponseModel();
            while (!ipresp.IsValidCommand)
            {
                ipresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!ipresp.IsValidHeader)
                {
                    break;
                }
            }

            if (ipresp == null || ipresp.Data == null || !ipresp.Data.Any() || ipresp.Data[0] != 0)
            {
                return false;
            }

            return true;
        }

        private bool SetPort(ushort port)
        {
            // The port travels in the last two bytes of a 4-byte payload.
            var cmdsetport = new SetPortRequestModel(port);
            cmdsetport.Write(_dfopWriter);

            // Ждем ответ от сканера.
            var portresp = new SetPortResponseModel();
            while (!portresp.IsValidCommand)
            {
                portresp.Read(_dfopReader);

                // Если данные не подходят, то пытаемся заново обработать блок.
                if (!portresp.IsValidHeader)
                {
                    break;
                }
            }

            if (portresp == null || portresp.Data == null || !portresp.Data.Any() || portresp.Data[0] != 0)
            {
                return false;
            }

            return true;
        }
    }
}
