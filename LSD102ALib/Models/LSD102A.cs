// The exchange with the device is the project's own: the vendor's protocol for the LSD102A is not
// available, so this library and its stand-in (stubs/ScannerStandIn/LSD102AStandIn.cs) use the
// smallest TCP request/reply exchange that carries the values the program needs and a scan stream.
// Every packet is header 0xa5 0x5a, command byte, data length (int32), data; little-endian (see
// BasePacketModel, Sdk/Command.cs). Each request gets one reply with the same command; while the
// stream is on, the device sends Frame packets between the replies.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Contracts;
using LSD102ALib.Sdk;
using static Contracts.Tools.MathTools;

namespace LSD102ALib.Models
{
    /// <summary>
    /// Реализует подключение к лазерному сканеру LSD102A, его параметры и получение кадров
    /// </summary>
    public class LSD102A : AbstractNetworkClient
    {
        /// <summary>
        /// Таймаут подключения и ожидания ответа по умолчанию, мс
        /// </summary>
        private const ushort DefaultTimeout = 5000;

        private TcpClient _client;
        private BinaryWriter _writer;
        private BinaryReader _reader;

        /// <summary>
        /// Ответ на последний запрос и сигнал о его получении от потока чтения
        /// </summary>
        private BasePacketModel _lastReply;
        private readonly AutoResetEvent _syncer = new AutoResetEvent(false);
        private readonly object _requestLocker = new object();

        /// <summary>
        /// Время запуска потока кадров
        /// </summary>
        private DateTime _starttime;

        /// <summary>
        /// Последний SetActionParameters записал значения, которые устройство применит только после
        /// перезапуска
        /// </summary>
        public bool RebootExpected { get; private set; }

        /// <summary>
        /// Инициализация
        /// </summary>
        public LSD102A(string remotehost, int remoteport, ushort timeout = 0)
        {
            Name = "LSD102A";
            RemoteHost = remotehost;
            RemotePort = remoteport;
            Timeout = timeout == 0 ? DefaultTimeout : timeout;
            IsInitialized = true;
        }

        /// <inheritdoc/>
        public override bool Connect()
        {
            if (!CanConnect)
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", Name));
                return false;
            }

            IsConnecting = true;
            try
            {
                _client = new TcpClient();
                if (!_client.ConnectAsync(RemoteHost, RemotePort).Wait(Timeout))
                    throw new TimeoutException("Нет ответа за " + Timeout + " мс.");
                _writer = new BinaryWriter(_client.GetStream());
                _reader = new BinaryReader(_client.GetStream());
                IsConnected = true;
                Task.Run(() => Process());
            }
            catch (Exception ex)
            {
                _client.Dispose();
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", Name, ex.GetBaseException().Message));
            }
            IsConnecting = false;

            return IsConnected;
        }

        /// <inheritdoc/>
        public override bool GetActionParameters(ref object[] parameters)
        {
            var reply = Request(Command.GetParameters);
            if (reply == null)
                return false;

            using (var reader = new BinaryReader(new MemoryStream(reply.Data)))
            {
                var scanner = new LSD102AScannerParametersModel
                {
                    RotateSpeed = reader.ReadUInt16(),
                    AngularResolution = reader.ReadUInt16() / Sdk.Sdk.AngleScale,
                    StartAngle = reader.ReadInt32() / Sdk.Sdk.AngleScale,
                    EndAngle = reader.ReadInt32() / Sdk.Sdk.AngleScale,
                    AngleCorrection = reader.ReadInt32() / Sdk.Sdk.AngleScale
                };
                var network = new LSD102ANetworkParametersModel
                {
                    Ip = new IPAddress(reader.ReadBytes(4)).ToString(),
                    Port = reader.ReadUInt16()
                };
                parameters = new object[] { scanner, network };
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool SetActionParameters(params object[] args)
        {
            var success = true;
            RebootExpected = false;

            if (args != null)
            {
                foreach (var arg in args)
                {
                    BasePacketModel reply;
                    if (arg is LSD102AScannerParametersModel scanner)
                    {
                        reply = Request(Command.SetScanParameters, Payload(writer =>
                        {
                            writer.Write(scanner.RotateSpeed);
                            writer.Write((ushort)Math.Round(scanner.AngularResolution * Sdk.Sdk.AngleScale));
                            writer.Write((int)Math.Round(scanner.StartAngle * Sdk.Sdk.AngleScale));
                            writer.Write((int)Math.Round(scanner.EndAngle * Sdk.Sdk.AngleScale));
                        }));
                    }
                    else if (arg is LSD102ANetworkParametersModel network)
                    {
                        reply = Request(Command.SetNetworkParameters, Payload(writer =>
                        {
                            writer.Write(IPAddress.Parse(network.Ip).GetAddressBytes());
                            writer.Write(network.Port);
                        }));
                    }
                    else
                    {
                        continue;
                    }

                    // The first refused group stops the loop; groups written before it stay on the device.
                    success = IsApplied(reply);
                    if (!success)
                    {
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка установки параметров.", Name));
                        break;
                    }
                    RebootExpected |= reply.Data[0] == Sdk.Sdk.AppliedAfterRestart;
                }
            }

            base.SetActionParameters(args);
            return success;
        }

        /// <inheritdoc/>
        public override bool StartAction()
        {
            if (_isstarted)
                return true;

            _starttime = DateTime.Now;
            base.StartAction();
            if (!IsStarted || !IsApplied(Request(Command.Stream, new byte[] { 1 })))
            {
                base.StopAction();
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool StopAction()
        {
            if (!_isstarted)
                return true;

            // Frames that still arrive before the reply are dropped, since IsStarted is already false.
            base.StopAction();
            return IsApplied(Request(Command.Stream, new byte[] { 0 }));
        }

        /// <inheritdoc/>
        public override bool Disconnect()
        {
            if (_isconnected)
            {
                StopAction();

                // IsConnected goes false before the socket closes, so the reading task ends quietly.
                base.Disconnect();
                _client.Close();
            }

            return true;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            Disconnect();
            _client?.Dispose();
            base.Dispose();
        }

        #region private methods

        /// <summary>
        /// Чтение пакетов устройства: кадры обрабатываются, ответы передаются ожидающему запросу
        /// </summary>
        private void Process()
        {
            try
            {
                while (IsConnected)
                {
                    var packet = new BasePacketModel();
                    packet.Read(_reader);

                    if (packet.Command == Command.Frame)
                    {
                        HandleFrame(packet.Data);
                    }
                    else
                    {
                        _lastReply = packet;
                        _syncer.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                if (IsConnected)
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Соединение прервано. {1}", Name, ex.Message));
            }
        }

        /// <summary>
        /// Отправка запроса и ожидание ответа с той же командой; null, если ответа нет
        /// </summary>
        private BasePacketModel Request(Command command, byte[] data = null)
        {
            lock (_requestLocker)
            {
                _syncer.Reset();
                try
                {
                    new BasePacketModel(command, data).Write(_writer);
                    _writer.Flush();
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка отправки команды {1}. {2}", Name, command, ex.Message));
                    return null;
                }

                if (!_syncer.WaitOne(Timeout) || _lastReply.Command != command)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Нет ответа на команду {1}.", Name, command));
                    return null;
                }

                return _lastReply;
            }
        }

        /// <summary>
        /// Ответ на установку или поток говорит, что команда принята
        /// </summary>
        private static bool IsApplied(BasePacketModel reply)
        {
            return reply != null && reply.Data.Length > 0 && reply.Data[0] != Sdk.Sdk.Refused;
        }

        /// <summary>
        /// Данные запроса, записанные в байтовый массив
        /// </summary>
        private static byte[] Payload(Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                write(writer);
                writer.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Разбор кадра в точки (см) и публикация события
        /// </summary>
        private void HandleFrame(byte[] data)
        {
            if (!_isstarted)
                return;

            var frame = new LSD102AScannerFrameModel();
            frame.LaserScanerFrame.Timestamp = (DateTime.Now - _starttime).TotalSeconds;

            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var angle = reader.ReadInt32() / Sdk.Sdk.AngleScale;
                var step = reader.ReadUInt16() / Sdk.Sdk.AngleScale;
                var count = reader.ReadUInt16();

                for (var i = 0; i < count; i++)
                {
                    var distance = reader.ReadUInt16() / Sdk.Sdk.DistanceScale;
                    var intensity = reader.ReadByte();

                    // At 0° the point lies on +X, at 90° on +Y; a point with no return (0) lies at the origin.
                    var radangle = (angle + i * step) * Math.PI / 180.0;
                    frame.LaserScanerFrame.Lines[0].Add(new Point3D<double>(distance * Math.Cos(radangle), distance * Math.Sin(radangle), 0, intensity));
                }
            }

            CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs(NetworkDataReceivedEventArgs.DataTypeEnum.dtANY, frame));
        }
        #endregion
    }
}
