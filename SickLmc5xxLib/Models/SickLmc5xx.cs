using Contracts;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using SickLmc5xxLib.Model;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;

namespace SickLmc5xxLib.Models
{
    /// <summary>
    /// Driver that speaks the framed ASCII command protocol: each request and reply is wrapped in
    /// STX (0x02) and ETX (0x03). All socket access goes through _locker so commands and the
    /// background frame reader never interleave on the stream.
    /// </summary>
    public class SickLmc5xx : AbstractNetworkClient
    {
        #region Поля, свойства

        /// <summary>
        /// Максимальный размер пакета
        /// </summary>
        private const ushort BUFFERSIZE = 8192;

        /// <summary>
        /// Таймаут по умолчанию
        /// </summary>
        private const int DEFAULTWAITINGTIMEOUT = 3000;

        /// <summary>
        /// Внутренний системный буфер
        /// </summary>
        private List<byte> _buffer;

        /// <summary>
        /// TCP-клиент для работы с сетью
        /// </summary>
        private TcpClient _client = null;

        /// <summary>
        /// Поток ввода/вывода по сетевому соединению
        /// </summary>
        private NetworkStream _ns = null;

        /// <summary>
        /// Секундомер
        /// </summary>
        private Stopwatch _timewatcher = null;

        /// <summary>
        /// Ссылка на последнюю строку с измерениями
        /// </summary>
        private string _lastframe = "";

        /// <summary>
        /// Локер
        /// </summary>
        private object _locker = new object();

        #endregion

        #region БАЗОВЫЕ МЕТОДЫ
        /// <summary>
        /// Получение параметров действия
        /// </summary>
        /// <param name="parameters">Ссылка на параметры</param>
        /// <returns>Статус выполнения действия</returns>
        public override bool GetActionParameters(ref object[] parameters)
        {
            // Статус выполнения
            bool res = true;

            // Получение параметров с оборудования
            var scanner_parameters = GetScannerParameters();
            // Both reads send commands, so the device must already be connected; with no replies
            // the default models come back and the result is still true.
            var tcp_parameters = GetNetworkParameters();

            // Формирование выходных параметров
            parameters = new object[] { scanner_parameters, tcp_parameters };

            return res;
        }

        /// <summary>
        /// Задание параметров действия
        /// </summary>
        /// <param name="parameters">Параметр - связной список параметров</param>
        /// <returns>Статус выполнения действия</returns>
        public override bool SetActionParameters(params object[] parameters)
        {
            // Статус выполнения
            bool res = true;

            // Each item is matched by type; items of other types are ignored, and once one setter
            // fails the remaining items are skipped.
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    if (res)
                    {
                        // Если параметры относятся к параметрам сканера
                        SickLmc5xxScannerParametersModel sick_lms_scan_params = parameter as SickLmc5xxScannerParametersModel;
                        if (sick_lms_scan_params != null)
                        {
                            // Отправка команд сканеру
                            res &= SetScannerParameters(sick_lms_scan_params);
                            continue;
                        }
                    }

                    if (res)
                    {
                        // Если параметры относятся к параметрам подключения
                        SickLmc5xxNetworkParametersModel sick_lms_net_params = parameter as SickLmc5xxNetworkParametersModel;
                        if (sick_lms_net_params != null)
                        {
                            // Отправка команд сканеру
                            res &= SetNetworkParameters(sick_lms_net_params);
                            continue;
                        }
                    }
                }
            }

            // Базовый вызов
            base.SetActionParameters(parameters);

            return res;
        }

        /// <summary>
        /// Подключиться
        /// </summary>
        public override bool Connect()
        {
            // Статус выполнения
            bool res = true;

            // Если устройство в простое(и доступно для установления соединения)
            if (CanConnect)
            {
                // Словили событие начала соединения
                IsConnecting = true;
                // The socket timeout is what stops Sick_Get_Response from blocking forever when
                // the device stays silent.
                if (res)
                {
                    try
                    {
                        _client = new TcpClient();
                        // Timeout is never zero here, because the constructor replaces 0 with
                        // DEFAULTWAITINGTIMEOUT (3000 ms).
                        _client.ReceiveTimeout = Timeout;
                        _client.Connect(RemoteHost, RemotePort);
                        _ns = _client.GetStream();

                        // Словили событие установленного соединения
                        IsConnected = true;
                    }
                    catch (Exception ex)
                    {
                        // Подключение не установлено
                        CallErrorRaisedEvent(this,
                            new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", Name, ex.Message));

                        // Загрузка завершилась неудачно
                        res = false;

                        // Словили событие неустановленного соединения
                        IsConnected = false;
                    }
                }

                // Словили событие окончания попытки соединения
                IsConnecting = false;
            }
            else
            {
                // Подключение не установлено
                CallErrorRaisedEvent(this, 
                    new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", Name));

                // Загрузка завершилась неудачно
                res = false;
            }

            // The output layout must be configured before any frame is read, because
            // Sick_Parse_Frame relies on fixed field positions.
            if (res)
            {
                // Установка вывода
                res = Sick_Set_Output_Config();
                if (!res)
                {
                    // Установка  вывода не выполнена
                    CallErrorRaisedEvent(this,
                        new ErrorRaisedEventArgs("{0}: Ошибка установки параметров.", Name));
                }

            }

            // The base class is only told of the connection once the device accepted its
            // configuration.
            if (res)
            {
                // Если все хорошо, вызов базового метода
                res = base.Connect();
            }

            return res;
        }

        /// <summary>
        /// При запуске действия
        /// </summary>
        public override bool StartAction()
        {
            // Статус выполнения
            bool res = true;

            // The base call runs first; it is expected to make IsStarted true, which the frame
            // loop in GetFramesAsync checks.
            if (res)
            {
                // Если все хорошо, вызов базового метода
                res = base.StartAction();
            }

            // Запрос подтверждения готовности сканера
            if (res)
            {
                // This waits, for at most Timeout, until the device reports a ready state before
                // measuring starts.
                res = Sick_Ready();
                if (!res)
                {
                    // Сканер не готов
                    CallErrorRaisedEvent(this,
                        new ErrorRaisedEventArgs("{0}: Устройство сканирования не готово к режиму измерения.", Name));
                }
            }

            // Запуск захвата данных
            if (res)
            {
                // Replies left over from the setup commands are cleared afterwards so the frame
                // reader starts on a fresh boundary.
                res = Sick_Start_Measure();
                if (!res)
                {
                    // Ошибка запуска захвата
                    CallErrorRaisedEvent(this,
                        new ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
                }
            }

            // Если все хорошо
            if (res)
            {
                // Очистка буфера
                _buffer.Clear();

                // Запуск таймера для периодических сообщений
                _timewatcher.Restart();

                // Запуск обработки сообщений от устроства
                GetFramesAsync();
            }

            return res;
        }

        /// <summary>
        /// При остановке действия
        /// </summary>
        /// <returns></returns>
        public override bool StopAction()
        {
            // Статус выполнения
            bool res = true;

            // Остановка захвата данных
            if (_isstarted)
            {
                // The frame loop ends after its current read, before the stop commands take the
                // stream; the shared lock serialises them.
                IsStarted = false;
                Sick_Stop_Measure();

                // Остановка таймера для периодических сообщений
                _timewatcher.Stop();
            }

            // Базвый вызов
            base.StopAction();

            return res;
        }

        /// <summary>
        /// Отключиться
        /// </summary>
        public override bool Disconnect()
        {
            // Статус выполнения
            bool res = true;

            // Если устройство подключено
            if (_isconnected)
            {
                if (res)
                {
                    // The measurement is stopped while the stream is still open, since stopping it
                    // needs to send commands.
                    StopAction();
                    _ns.Close();
                    _client.Close();
                }
            }

            // Базовый вызов
            base.Disconnect();

            return res;
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public override void Dispose()
        {
            // Отключаемся от TCP клиента
            Disconnect();
            if (_ns != null)
            {
                _ns.Dispose();
            }
            if(_client != null)
            {
                _client.Dispose();
            }

            // Базовый вызов
            base.Dispose();
        }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="remotehost">IP-адрес сканера</param>
        /// <param name="remoteport">Подключаемый порт</param>
        /// <param name="timeout">Таймаут</param>
        public SickLmc5xx(string remotehost, int remoteport, ushort timeout = 0)
        {
            // A timeout of 0 means "use the default", so 3000 ms applies.
            Name = "SickLmc5xx";
            RemoteHost = remotehost;
            RemotePort = remoteport;
            Timeout = (timeout == 0 ? DEFAULTWAITINGTIMEOUT : timeout);

            _buffer = new List<byte>();
            _timewatcher = new Stopwatch();

            // The byte buffer and stopwatch are created here, before any connect, because
            // StartAction uses both.
            IsInitialized = true;
        }

        #endregion

        #region Communication
        /// <summary>
        /// Запрос на разрешение чтения параметров 
        /// </summary>
        /// <returns>Статус, разрешение выдано</returns>
        private bool Sick_Authorization()
        {
            // Статус действия
            bool res = false;

            // Запрос уровня авторизации
            string reply = Sick_Handle_Command("sMN SetAccessMode 03 F4724744");
            // Если ответ не пуст, обработка ответа
            if (!string.IsNullOrEmpty(reply))
            {
                // A successful reply has exactly three tokens and the last one is "1"; any other
                // shape counts as refused.
                string[] tokens = reply.Split(' ');
                if (tokens.Length == 3)
                {
                    res = tokens[2] == "1";
                }
            }

            return res;
        }

        /// <summary>
        /// Запрос состояния готовности устройства
        /// </summary>
        /// <returns>Статус, устройство готово</returns>
        private bool Sick_Ready()
        {
            // Статус действия
            bool res = false;

            // The loop keeps polling while the state token is neither "6" nor "7". It leaves on a
            // ready state or a short reply, or once Timeout has passed; an empty reply (read error)
            // takes a whole Timeout.
            Stopwatch waiting = Stopwatch.StartNew();
            while (waiting.ElapsedMilliseconds < Timeout)
            {
                // Запрос текущего состояния системы
                string reply = Sick_Handle_Command("sRN STlms");
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(reply))
                {
                    string[] tokens = reply.Split(' ');
                    if (tokens.Length > 2)
                    {
                        res = tokens[2] == "6" || tokens[2] == "7";
                        if (res)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Установка параметров устройства вывода
        /// </summary>
        private bool Sick_Set_Output_Config()
        {
            // Статус действия
            bool res = false;

            // The configuration write is only accepted after the login, and success is judged by a
            // two-token reply.
            if (Sick_Authorization())
            {
                // Запрос текущего состояния системы
                string reply = Sick_Handle_Command("sWN LMDscandatacfg 0 0 1 0 0 1 0 0 0 0 0 +1");
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(reply))
                {
                    res = reply.Split(' ').Length == 2;
                }
            }

            return res;
        }

        /// <summary>
        /// Установка режима работы сканера
        /// </summary>
        /// <param name="isscaning">Режим сканирования</param>
        /// <returns>Статус действия</returns>
        private bool Sick_Set_Mode(bool isscaning)
        {
            // Статус действия
            bool res = false;

            // Argument 1 makes the device push scans on its own; 0 stops that. The echoed third
            // token must match the request.
            string reply = Sick_Handle_Command($"sEN LMDscandata {(isscaning ? "1" : "0")}");
            // Если ответ не пуст, обработка ответа
            if (!string.IsNullOrEmpty(reply))
            {
                string[] tokens = reply.Split(' ');
                if (tokens.Length > 2)
                {
                    res = tokens[2] == (isscaning ? "1" : "0");
                }
            }

            return res;
        }

        /// <summary>
        /// Запуск захвата изображения с устройства
        /// </summary>
        private bool Sick_Start_Measure()
        {
            // Статус действия
            bool res = false;

            // Measuring is started in three steps, each needing the one before: start the laser,
            // then run, then enable the data stream.
            if (Sick_Authorization())
            {
                // Запрос состояния системы
                string reply = Sick_Handle_Command("sMN LMCstartmeas");
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(reply))
                {
                    string[] tokens = reply.Split(' ');
                    if (tokens.Length > 2)
                    {
                        res = tokens[2] == "0";
                    }
                }

                if (res)
                {
                    // Запрос состояния системы
                    reply = Sick_Handle_Command("sMN Run");
                    // Если ответ не пуст, обработка ответа
                    if (!string.IsNullOrEmpty(reply))
                    {
                        string[] tokens = reply.Split(' ');
                        if (tokens.Length > 2)
                        {
                            res &= tokens[2] == "1";
                        }
                    }
                }

                if (res)
                {
                    // Запуск режима измерений
                    res = Sick_Set_Mode(true);
                }
            }

            return res;
        }

        /// <summary>
        /// Получение очередного кадра изображения
        /// </summary>
        private string Sick_Get_Frame()
        {
            // An empty result means there was no new frame: it is returned both on an empty reply
            // and when the frame repeats the last one.
            string res = "";

            lock (_locker)
            {
                // Запрос текущего состояния системы
                string reply = Sick_Handle_Command("sRN LMDscandata");
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(reply))
                {
                    if (reply.Split(' ').Length > 2)
                    {
                        if (reply != _lastframe)
                        {
                            _lastframe = reply;
                            res = reply;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Остановка захвата
        /// </summary>
        /// <returns>Статус выполнения операции</returns>
        private bool Sick_Stop_Measure()
        {
            // Статус действия
            bool res = false;

            // The stream is disabled first so that later replies are not mixed with scan
            // telegrams.
            if (Sick_Set_Mode(false) && Sick_Authorization())
            {
                // Запрос состояния системы
                string reply = Sick_Handle_Command("sMN LMCstopmeas");
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(reply))
                {
                    string[] tokens = reply.Split(' ');
                    if (tokens.Length > 2)
                    {
                        res = tokens[2] == "0";
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Общение с устройством
        /// </summary>
        /// <param name="cmd">Команда</param>
        /// <returns>Ответ</returns>
        private string Sick_Handle_Command(string cmd)
        {
            // Запрос
            List<byte> request = new List<byte>();
            // STX, then the ASCII command, then ETX, which is how the device frames its telegrams.
            request.Add(0x02);
            request.AddRange(Encoding.ASCII.GetBytes(cmd));
            request.Add(0x03);

            // The command is written and its reply read under one lock, so the frame loop cannot
            // take the reply; scan telegrams queued before the reply are passed over.
            lock (_locker)
            {
                // Отправка команды
                _ns.Write(request.ToArray(), 0, request.Count);

                string reply;
                while ((reply = Sick_Get_Response()).StartsWith("sSN LMDscandata")) { }
                return reply;
            }
        }

        /// <summary>
        /// Получение ответа
        /// </summary>
        /// <returns>Ответ</returns>
        private string Sick_Get_Response()
        {
            string res = "";

            // Bytes received after the ETX stay in _buffer for the next call, so several telegrams
            // arriving in one read are handled one per call.
            lock (_locker)
            {
                byte[] buffer = new byte[BUFFERSIZE];

                // Поиск конца текущего ответа
                int index = _buffer.FindIndex(b => b == 0x03);

                // Если не найден
                while (index < 0)
                {
                    // Чтение из потока
                    int bytes_read = 0;
                    // A read timeout or closed socket ends the wait; the result is then empty and
                    // nothing is removed from the buffer. A closed socket also ends the frame loop.
                    try
                    {
                        bytes_read = _ns.Read(buffer, 0, buffer.Length);
                    }
                    catch
                    {
                        break;
                    }

                    // Если данные получены, добавление из в буфер
                    if (bytes_read > 0)
                    {
                        _buffer.AddRange(buffer.ToList().GetRange(0, bytes_read));
                        index = _buffer.FindIndex(b => b == 0x03);
                    }
                    else
                    {
                        IsStarted = false;
                        break;
                    }
                }

                // This drops the leading STX at 0 and stops before the ETX. For example, with ETX
                // at 5 the 4 bytes from 1 to 4 are returned.
                if (_buffer.Count > 1 && index > 1)
                {
                    res = Encoding.ASCII.GetString(_buffer.ToArray(), 1, index - 1);
                }
                // The telegram is consumed including its ETX, even when it was empty.
                if (index >= 0)
                {
                    _buffer.RemoveRange(0, index + 1);
                }
            }

            return res;
        }

        /// <summary>
        /// Получение/обработка потока кадров с изображением
        /// </summary>
        private async void GetFramesAsync()
        {
            // Если сканирование разрешено
            while (IsStarted)
            {
                // The blocking read runs on the thread pool; events are raised back on the
                // caller's context after each await.
                var response = await Task.Run(() =>
                {
                    return Sick_Get_Response();
                });
                if (!string.IsNullOrEmpty(response))
                {
                    SickLmc5xxScannerFrameModel frame;
                    try
                    {
                        frame = Sick_Parse_Frame(response);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        // A telegram with a field that is no hex number of its size is skipped.
                        continue;
                    }
                    CallDataReceivedEvent(this,
                        new NetworkDataReceivedEventArgs(NetworkDataReceivedEventArgs.DataTypeEnum.dtANY,
                    frame));
                }
            }
        }

        /// <summary>
        /// Получение информации о текущих настройках сканера
        /// </summary>
        /// <returns>Класс с информацией о текущих настройках</returns>
        private SickLmc5xxScannerParametersModel GetScannerParameters()
        {
            // Fields keep their defaults unless the reply has exactly 7 tokens with the expected
            // header.
            var res = new SickLmc5xxScannerParametersModel();

            string param = Sick_Handle_Command("sRN LMPscancfg");
            // Если ответ не пуст, обработка ответа
            if (!string.IsNullOrEmpty(param))
            {
                string[] parameters = param.Split(' ');
                if (parameters.Length == 2 + 5 && string.Compare(parameters[0], "sRA") == 0 && string.Compare(parameters[1], "LMPscancfg") == 0)
                {
                    // Hex hundredths of Hz: 0x1388 = 5000 gives 50 Hz.
                    res.RotateSpeed = uint.Parse(parameters[2], NumberStyles.HexNumber) / 100; // Частота сканирования 50Гц = 0x1388 /100
                    res.AngularResolution = uint.Parse(parameters[4], NumberStyles.HexNumber) / 10000.0; // Угловое разрешение 0.1667 = 0x411/10000
                    // Signed 32-bit hex: 0xFFFCE330 = -50000, which divided by 10000 gives -5
                    // degrees. Integer division drops any fraction.
                    res.StartAngle = int.Parse(parameters[5], NumberStyles.HexNumber) / 10000; // Начальный угол -5 = 0xFFFCE330/10000
                    res.StopAngle = int.Parse(parameters[6], NumberStyles.HexNumber) / 10000; // Конечный угол 185 = 0x1C87C0/10000
                }
            }

            return res;
        }

        /// <summary>
        /// Задание параметров сканирования
        /// </summary>
        /// <param name="scannerParameters">Параметры сканера</param>
        /// <returns>Статус выполнения операции</returns>
        private bool SetScannerParameters(SickLmc5xxScannerParametersModel scannerParameters)
        {
            // Статус выполнения функции
            bool res = false;

            // Если авторизация операции не прошла, выход из функции
            if (!Sick_Authorization())
            {
                return res;
            }

            // Values are sent in decimal with an explicit sign: 50 Hz becomes +5000, and 0.1667
            // degrees becomes +1667.
            string cmd = "sMN mLMPsetscancfg";

            // Адрес
            cmd += $" +{scannerParameters.RotateSpeed * 100}"; // Частота сканирования 50Гц = 50*100Гц
            // The second value is sent as a fixed 1.
            cmd += " +1"; // По умолчанию
            cmd += $" +{(uint)Math.Round(scannerParameters.AngularResolution * 10000)}"; // Угловое разрешение 0.1667 = 0.1667*10000
            cmd += $" {(scannerParameters.StartAngle < 0 ? "" : "+")}{scannerParameters.StartAngle * 10000}"; // Начальный угол -5 = -5*10000
            cmd += $" {(scannerParameters.StopAngle < 0 ? "" : "+")}{scannerParameters.StopAngle * 10000}"; // Конечный угол 185 = 185*10000

            string param = Sick_Handle_Command(cmd);
            // Если ответ не пуст, обработка ответа
            if (!string.IsNullOrEmpty(param))
            {
                string[] parameters = param.Split(' ');
                // The device answers with 8 tokens, and status "0" means it accepted the settings.
                if (parameters.Length == 2 + 6 && string.Compare(parameters[0], "sAN") == 0 && string.Compare(parameters[1], "mLMPsetscancfg") == 0)
                {
                    res = parameters[2] == "0";
                }
            }

            return res;
        }
        /// <summary>
        /// Получение информации о текущих настройках сканера
        /// </summary>
        /// <returns>Класс с информацией о текущих настройках</returns>
        private SickLmc5xxNetworkParametersModel GetNetworkParameters()
        {
            var res = new SickLmc5xxNetworkParametersModel();

            string ip = Sick_Handle_Command("sRN EIIpAddr");
            // Если ответ не пуст, обработка ответа
            if (!string.IsNullOrEmpty(ip))
            {
                string[] parameters = ip.Split(' ');
                if (parameters.Length == 2 + 4 && string.Compare(parameters[0], "sRA") == 0 && string.Compare(parameters[1], "EIIpAddr") == 0)
                {
                    // Each octet arrives as a hex byte, so C0 A8 00 65 becomes 192.168.0.101.
                    byte b1 = byte.Parse(parameters[2], NumberStyles.HexNumber);
                    byte b2 = byte.Parse(parameters[3], NumberStyles.HexNumber);
                    byte b3 = byte.Parse(parameters[4], NumberStyles.HexNumber);
                    byte b4 = byte.Parse(parameters[5], NumberStyles.HexNumber);
                    res.Ip = $"{b1}.{b2}.{b3}.{b4}";
                }
            }

            string port = Sick_Handle_Command("sRN EIHstPort");
            if (!string.IsNullOrEmpty(port))
            {
                string[] parameters = port.Split(' ');
                if (parameters.Length == 2 + 1 && string.Compare(parameters[0], "sRA") == 0 && string.Compare(parameters[1], "EIHstPort") == 0)
                {
                    res.Port = ushort.Parse(parameters[2], NumberStyles.HexNumber);
                }
            }

            return res;
        }

        /// <summary>
        /// Задание параметров сетевого подключения
        /// </summary>
        /// <param name="networkParameters">Параметры подключения</param>
        /// <returns>Статус выполнения операции</returns>
        private bool SetNetworkParameters(SickLmc5xxNetworkParametersModel networkParameters)
        {
            // Статус выполнения функции
            bool res = false;

            // Если авторизация операции не прошла, выход из функции
            if (!Sick_Authorization())
            {
                return res;
            }

            // Сборка команды
            string cmd = "sWN EIIpAddr";

            // Валидация IP-адреса
            if (IPAddress.TryParse(networkParameters.Ip, out IPAddress ip))
            {
                byte[] addressBytes = ip.GetAddressBytes();
                cmd += " " + System.BitConverter.ToString(addressBytes).Replace("-", " ");

                // Отправка команды на сменк IP-адреса
                string param = Sick_Handle_Command(cmd);
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(param))
                {
                    string[] parameters = param.Split(' ');
                    if (parameters.Length == 2 && string.Compare(parameters[0], "sWA") == 0 && string.Compare(parameters[1], "EIIpAddr") == 0)
                    {
                        res = true;
                    }
                }
            }

            if (res)
            {
                // Сборка команды
                res = false;
                // The port is written only after the address write succeeded; it is sent in
                // decimal with a sign.
                string portCmd = "sWN EIHstPort";
                portCmd += $" +{networkParameters.Port}";
                string param = Sick_Handle_Command(portCmd);
                // Если ответ не пуст, обработка ответа
                if (!string.IsNullOrEmpty(param))
                {
                    string[] parameters = param.Split(' ');
                    if (parameters.Length == 2 && string.Compare(parameters[0], "sWA") == 0 && string.Compare(parameters[1], "EIHstPort") == 0)
                    {
                        res = true;
                    }
                }
            }

            return res;
        }

        #endregion

        #region Обработка данных
        /// <summary>
        /// Обработка ответа от устройства
        /// </summary>
        /// <param name="response">Ответ</param>
        /// <returns>Класс сканера</returns>
        private SickLmc5xxScannerFrameModel Sick_Parse_Frame(string response)
        {
            /*
             * Пример ответа
             * 
             * Отправка команды
             * <STX>sRN LMDscandata<ETX>
             * 
             * Ответ
             * <STX>sRA LMDscandata 1 DIST1 463BED6B FFF92230 00000000 00000000 0158CE28 04FB2 0 0 BB9 2EE2B1 10C 1 3 1A4 0 01A4 01A4 0F47 0F49 0F69 0F82 0F93 0F42 0E3D 0DC2 0E7C 0F62 1015 10FF 1141 1245 136C 1635 1897 1969 1850 17A7 1774 1783 16ED 15C2 15AB 1663 16EF 1745 1783 181E 1870 18BF 18EE 18B8 1850 17FF 17CD 177B 1753 172C 16AF 163A 155D 151E 14C7 147E 141E 13C9 13A2 1375 1328 12E3 12A0 124B 11F6 11BE 1187 116E 1152 112C 10D9 109F 1081 109A 1069 1032 106B 104C 1051 1057 10A9 1188 1245 1313 13BD 1448 1546 1566 151C 145A 13F2 13B4 1393 134E 12FA 12C0 1310 1349 1389 137C 1343 12E0 12A0 125D 12A8 12C1 12BB 1315 1345 12FA 12BB 1282 12AD 136F 1473 14E6 151A 155E 15F2 1678 16B6 1683 15FC 155F 14DB 1480 142C 13DE 12DD 11E2 1121 1093 102B 0FB9 0F4F 0F2A 0EFA 0EFE 0F07 0EAE 0D70 0D4F 0E64 0F1E 0E12 0D36 0D5E 0D69 0E51 0E8A 0E8F 0E74 0E93 0E95 0E87 0E7F 0E70 0E5B 0E49 0E47 0E57 0E8B 0E92 0E20 0DF3 0D81 0D3A 0CE2 0CA5 0C8E 0C78 0C75 0C93 0C9E 0C67 0B94 0B47 0B09 0ACE 0ABC 0A9C 0A71 0A2F 09F5 09E2 0A0C 09F7 096A 09B4 098C 094E 090F 08A1 0840 0816 07EC 07D9 07E1 07E5 07BD 075A 0729 0708 06A8 0633 058E 0559 052C 0529 0559 04FC 04CB 049E 03EF 0369 031F 0342 0318 0316 02DA 02A5 026E 024F 0256 0259 025D 0255 0243 0249 0249 0125 000000 <ETX>
             *
             * Расшифровка ответа: 
             * <STX>sRA LMDscandata  2132 DIST1 463BED6B FFF92230 00000000 00000000 0158CE28 04FB2 0 0 BB9 2E7279 10C 1 3 1A4 0 01A4 01A4 0F47 0F49 0F69 0F82 0F93 0F42 0E3D 0DC2 0E7C 0F62 1015 10FF 1141 1245 136C 1635 1897 1969 1850 17A7 1774 1783 16ED 15C2 15AB 1663 16EF 1745 1783 181E 1870 18BF 18EE 18B8 1850 17FF 17CD 177B 1753 172C 16AF 163A 155D 151E 14C7 147E 141E 13C9 13A2 1375 1328 12E3 12A0 124B 11F6 11BE 1187 116E 1152 112C 10D9 109F 1081 109A 1069 1032 106B 104C 1051 1057 10A9 1188 1245 1313 13BD 1448 1546 1566 151C 145A 13F2 13B4 1393 134E 12FA 12C0 1310 1349 1389 137C 1343 12E0 12A0 125D 12A8 12C1 12BB 1315 1345 12FA 12BB 1282 12AD 136F 1473 14E6 151A 155E 15F2 1678 16B6 1683 15FC 155F 14DB 1480 142C 13DE 12DD 11E2 1121 1093 102B 0FB9 0F4F 0F2A 0EFA 0EFE 0F07 0EAE 0D70 0D4F 0E64 0F1E 0E12 0D36 0D5E 0D69 0E51 0E8A 0E8F 0E74 0E93 0E95 0E87 0E7F 0E70 0E5B 0E49 0E47 0E57 0E8B 0E92 0E20 0DF3 0D81 0D3A 0CE2 0CA5 0C8E 0C78 0C75 0C93 0C9E 0C67 0B94 0B47 0B09 0ACE 0ABC 0A9C 0A71 0A2F 09F5 09E2 0A0C 09F7 096A 09B4 098C 094E 090F 08A1 0840 0816 07EC 07D9 07E1 07E5 07BD 075A 0729 0708 06A8 0633 058E 0559 052C 0529 0559 04FC 04CB 049E 03EF 0369 031F 0342 0318 0316 02DA 02A5 026E 024F 0256 0259 025D 0255 0243 0249 0249 0125 000000 <ETX>
             * 
             * Информация о полях
             * sRA LMDscandata  4475 DIST1 463BED6B FFF92230 00000000 00000000 0158CE28 04FB2 0 0 BB9 2E8A92 10C 1 3 34F 0 034F 034F 0F67 0F66 0F5B 0633
             * sRA - Ответ на запрос чтения
             * LMDscandata - Команда 
             * 4475 - Фиксированое значение
             * DIST1 - Единица измерения расстояния в см
             * 463BED6B - Опорный аппоратный счетчик
             * FFFA01C8 - Начальный угол в зафиксированных единицах измерениях (FFFFC930 -> -14032 -> -14032/10000 = -1.4032 град)
             * 00000000 - Разрешение угла
             * 00000000 - Опорный ** предыдущего сканирования
             * 0144AE40 - Конечный угол в зафиксированных единицах измерениях (0158CE28 -> 01 CD EC 80 -> 1871680 -> 1871680/10000 = 187.168 град)
             * 04FB2 - Разрешение угла в зафиксированных единицах измерениях (04FB2 -> 00 04 FB 80 -> 323968 -> 323968/10000000 = 0.323968 град) = 2 ^ -16 (должно быть 5/360 = 0.0138888888888889 град)
             * 0 - Направление вращения 
             * 0 - Флаг смещения
             * BB9 - Частота сканирования в зафиксированных единицах измерения (BB9 -> 2979) (дефолтное 50000 Гц -> 50 Гц)
             * 2E57FE - Резервный аппоратный счетчик
             * 11C - Число точек сканирования 1095 (1 - во втором байте) (номер байта определяется % 255)
             * 1 - Флаг записи данных
             * 3 - Размер одного диапазона
             * 152 - Число диапазонов (152 -> 00 01 52 -> 338 диапазонов)
             * 0 - Начальный угол
             * 0158 - Конечный угол
             * 0158 - Уровень первого диапазона
             * Далее идут 339 , 3C , 0F70 , 0F62 , 0F58 , 0F6B , 0F7A , 0EAC , 0E3B , 0DE2 , 0EA1, 0F9E , 
             * 102A , 112D , 1259 , 1537 , 179B , 195F , 1927 , 17E4 , 1780 , 1799, 1791 , 1718 , 1623 , 
             * 1648 , 1688 , 179D , 180D , 187C , 1918 , 18CC , 18EE , 18F6 , 18BB , 1846 , 182D , 1872 , 18A8 ,
             * 1775 , 1725 , 1718 , 16FB , 16BA , 169A , 1648 , 15AE , 15A0 , 15B2 , 1550 , 1534 , 14F8 , 1503 ,
             * 14EF , 14F3 , 151D , 151F , 151A , 14DA , 14A1 , 146F , 152E , 1593 , 15D3 , 15D8 , 15C6 , 162F ,
             * 16B5 , 171E , 171C , 1748 , 1779 , 1793 , 174C , 1743 , 1825 , 1828 , 17D1 , 17BC , 18CC , 187E ,
             * 18B9 , 18C5 , 18A5 , 185D , 186D , 1871 , 1861 , 1841 , 1820 , 17E0 , 17AB , 17AC , 17DE , 17B4 ,
             * 1710 , 1597 , 1598 , 14F9 , 14EB , 1569 , 153A , 1568 , 15BC , 14AE , 1400 , 12D8 , 12DB , 12A0 ,
             * 120E , 1285 , 1272 , 12F3 , 12E1 , 11F3 , 120E , 11C5 , 100E , 0EE3 , 0934 , 068D , 0515 , 036A ,
             * 02E8 , 02C2 , 02C1 , 0298 , 023A , 018D , 014A , 00F1 , 00A8 , 007B , 004E , 003F , 003A , 004A
             * <ETX>
             */

            var res = new SickLmc5xxScannerFrameModel();

            // Это данные измерений
            res.LaserScanerFrame = new LaserScannerFrameModel() { Timestamp = _timewatcher.Elapsed.TotalSeconds };

            // Перечень точек
            res.RawPoints = new List<SphericPointModel<double>>();

            // Every number in the reply is a hex token; index 25 is where the angle and channel
            // block is taken to start.
            string[] parameters = response.Split(' ');

            // Стартовый индекс всех данных
            int index = 26 - 1;

            // Если параметров достаточно
            if (parameters.Length > index + 2)
            {
                // Стартовый угол в зафиксированных единицах
                int fixedStartAngle = int.Parse(parameters[index++], NumberStyles.HexNumber);
                // Разрешение в зафиксированных единицах
                ushort resangle = ushort.Parse(parameters[index++], NumberStyles.HexNumber);
                
                // Кол-во значений расстояния
                ushort rangesize = ushort.Parse(parameters[index++], NumberStyles.HexNumber);

                // Если в ответе нет всех значений расстояния и числа значений интенсивности
                if (parameters.Length <= index + rangesize + 6)
                {
                    // The distance channel must be followed by the 6 skipped tokens and the
                    // intensity count.
                    return res;
                }

                ushort[] ranges = new ushort[rangesize];

                // Получение массива данных о расстоянии
                for (int i = 0; i < rangesize; i++)
                {
                    ranges[i] = ushort.Parse(parameters[index++], NumberStyles.HexNumber);
                }

                // Пропуск служебных данных
                index += 6;

                // Кол-во значений интенсивности
                ushort intensitysize = ushort.Parse(parameters[index++], NumberStyles.HexNumber);

                // Если в ответе нет всех значений интенсивности
                if (parameters.Length < index + intensitysize)
                {
                    return res;
                }

                byte[] intensities = new byte[intensitysize];
                for (int i = 0; i < intensitysize; i++)
                {
                    intensities[i] = byte.Parse(parameters[index++], NumberStyles.HexNumber);
                }

                // Перевод знач. углов в градусы
                double firstAngle = fixedStartAngle / 10000.0;
                // 10000 units per degree, so 0x683 = 1667 gives 0.1667 degrees between points.
                double deltaAngle = resangle / 10000.0;

                // Сборка пакета
                for (int i = 0; i < Math.Min(rangesize, intensitysize); i++)
                {
                    // Получение данных об угле и расстоянии
                    double radius = ranges[i] / 10.0;

                    // Если все данные корректны
                    if (radius != 0)
                    {
                        // Формирование данных о сферических координатах
                        double theta = firstAngle + i * deltaAngle;
                        // Points with zero distance are skipped, so indexes in RawPoints and in
                        // the line may not match the index in the scan.
                        res.RawPoints.Add(new SphericPointModel<double>()
                        {
                            Angle = theta,
                            Radius = radius
                        });

                        // Расчет координат в системе СК сканирования
                        double rad = theta * Math.PI / 180;
                        // The division by 10 puts radius in tenths of the raw unit; x and y use
                        // that same unit, with 0 degrees on the +X axis.
                        double x = radius * Math.Cos(rad);
                        double y = radius * Math.Sin(rad);

                        // Добавление в систему координат
                        res.LaserScanerFrame.Lines[0].Add(new Point3D<double>()
                        {
                            X = x,
                            Y = y,
                            Z = 0,
                            Intensity = intensities[i]
                        });
                    }
                }
            }

            // Вернуть статус
            return res;
        }

        #endregion

    }
}
