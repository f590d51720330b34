/*
 * Drives a scanning device over a serial port as a request and reply exchange. SetActionParameters
 * writes a command and queues the number of reply bytes it expects. The port's DataReceived
 * handler appends incoming bytes to a shared queue, and the Handling thread started by StartAction
 * cuts replies of the expected length off that queue and raises DataReceived for each one. A
 * one-shot timer armed by each write reports a missing reply if Handling hasn't stopped it within
 * Timeout milliseconds. _locker guards both queues, which the caller, the serial event thread and
 * Handling all touch; calls go Connect, StartAction, then SetActionParameters.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace Contracts
{
    /// <summary>
    /// COM клиент устройства сканирования
    /// </summary>
    public class ScanSystemCOMClient : AbstractNetworkClient
    {
        /// <summary>
        /// Created in the constructor with 9600 baud, no parity, 8 data bits and one stop bit,
        /// unless a ready port is passed in, whose own settings are then kept.
        /// </summary>
        private SerialPort _comport;

        /// <summary>
        /// Runs Handling; a new thread is created on each StartAction, and StopAction aborts it
        /// only if it is still running after the stop flag drops.
        /// </summary>
        private Thread _handlethread;
        /// <summary>
        /// One-shot reply timer with interval Timeout and AutoReset false, so each write arms it
        /// once; Handling stops it when a full reply arrives, otherwise WaitingDataTimerProcess
        /// fires.
        /// </summary>
        private readonly System.Timers.Timer _waitingdatatimer;

        #region Параметры, не пользователя
        /// <summary>
        /// Время ожидания получения результата от контроллера (мсек)
        /// </summary>
        private const int DEFAULTWAITINGTIMEOUT = 3000;
        /// <summary>
        /// Скорость ответа контроллера устройства сканирования по умолчанию
        /// </summary>
        private const int DEFAULTCOMBAUDRATE = 9600;
        /// <summary>
        /// Четность данных устройства сканирования по умолчанию
        /// </summary>
        private const Parity DEFAULTCOMPARITY = Parity.None;
        /// <summary>
        /// Бит в байте данных устройства сканирования по умолчанию
        /// </summary>
        private const int DEFAULTCOMDATABITS = 8;
        /// <summary>
        /// Бит окончания в данных устройства сканирования по умолчанию
        /// </summary>
        private const StopBits DEFAULTCOMSTOPBITS = StopBits.One;
        #endregion
        /// <summary>
        /// Устанавливает соединение клиента с сервером *<seealso cref="StartAction"/>
        /// </summary>
        public override bool Connect()
        {
            bool result = true;
            // CanConnect needs IsInitialized and neither IsConnecting nor IsConnected, so calling
            // Connect on an already open port raises an error and returns false instead of
            // reopening it.
            if (CanConnect)
            {
                // IsConnecting stays raised while Open runs, so bound views see CanConnect false
                // during that time.
                IsConnecting = true;
                try
                {
                    _comport.Open();
                    IsConnected = true;
                }
                catch (Exception e)
                {
                    // Any exception from Open ends here; its text goes out through ErrorRaised
                    // together with Name, and IsConnected is forced to false.
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " +
                        "Устройство недоступно для подключения\n{1}", Name, e.Message));
                    result = false;
                    IsConnected = false;
                }
                IsConnecting = false;
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " +
                    "Устройство недоступно для подключения.", Name));
                result = false;
            }
            return result;
        }
        public override bool StartAction()
        {
            bool result = true;
            string mess = "";
            // Only the first call after a stop does anything; calling StartAction again while
            // running just returns true.
            if (!_isstarted)
            {
                // The base sets IsStarted only when already connected; if it did not, Handling
                // sees _isstarted false and its thread ends at once.
                base.StartAction();
                try
                {
                    _handlethread = new Thread(Handling);
                    _handlethread.IsBackground = true;
                    _handlethread.Name = Name;
                    _handlethread.Start();

                    // Leftover bytes and pending expected sizes from an earlier run are dropped,
                    // so the first new reply is not cut at a stale boundary.
                    lock (_locker)
                    {
                        _buffer.Clear();
                        _expectedbuffersize.Clear();
                    }
                    // The port's own buffers are flushed as well; on a port that is not open these
                    // properties throw, and the catch turns that into IsStarted false and an
                    // error.
                    if (_comport.BytesToWrite > 0)
                        _comport.DiscardOutBuffer();
                    if (_comport.BytesToRead > 0)
                        _comport.DiscardInBuffer();
                }
                catch (Exception e)
                {
                    result = false;
                    IsStarted = false;
                    mess = e.Message;
                }
            }

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " + "Ошибка начала отправки/получения данных {1}", Name, mess));
            return result;
        }

        /// <summary>
        /// Принимает данные для отправки на устройство и ожидаемую длину ответа.
        /// Требует наличие подключения к устройству .
        /// </summary>
        /// <param name="args">Массив параметров: данные для отправки (массив байт) и ожидаемая длина ответа в байтах</param>
        /// <returns> true, если параметры установлены<br>false в противном случае</br> </returns>
        public override bool SetActionParameters(params object[] args)
        {
            bool result = true;
            // Empty args send nothing and queue nothing; the base still stores the empty array.
            if (args.Length > 0)
            {
                int expectedsize = 0;
                // A missing or non-int second argument queues 0, which Handling consumes on its
                // next pass without raising DataReceived.
                if (args.Length > 1 && args[1] is int) expectedsize = (int)args[1];
                // Sizes are queued in call order, so replies are matched to requests first in,
                // first out: after two calls with sizes 4 and 6, the first 4 buffered bytes form
                // one event and the next 6 the second.
                lock (_locker)
                    _expectedbuffersize.Enqueue(expectedsize);

                // A first argument that is not a byte array queues a size but writes nothing and
                // leaves the timer unarmed.
                if (args[0] is byte[])
                {
                    byte[] data = (byte[])args[0];
                    // Write blocks on the caller's thread, and an exception from it is not caught
                    // here, so it reaches the caller.
                    _comport.Write(data, 0, data.Length);
                    _waitingdatatimer.Start();
                }
            }
            if (result)
            {
                result = base.SetActionParameters(args);
            }

            return result;
        }

        public override bool StopAction()
        {
            bool result = true;
            string mess = "";
            if (_isstarted)
            {
                // Clearing IsStarted through the base ends Handling's loop at its next check; the
                // 300 ms pause gives the thread time to leave.
                base.StopAction();
                try
                {
                    if (_handlethread != null)
                    {
                        Thread.Sleep(300);
                        // A ThreadState equal to exactly Background means the thread is still
                        // running; only then is it aborted, the forced stop reported and the reply
                        // timer stopped.
                        if (_handlethread.ThreadState == ThreadState.Background)
                        {
                            _handlethread.Abort();
                            CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Принудительное завершение прослушивания", Name));
                            _waitingdatatimer.Stop();
                        }
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    mess = e.Message;
                }
            }

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " + "Ошибка при остановке устройства {1}", Name, mess));
            return result;

        }

        /// <summary>
        /// Закрывает порт нижнего устройства
        /// </summary>
        public override bool Disconnect()
        {
            bool result = true;
            if (IsConnected)
            {
                // StopAction runs first so Handling is no longer polling while the port closes.
                StopAction();

                _comport.Close();
                IsConnected = false;
                // IsConnecting is cleared as well, because the reply timer may have left it
                // raised.
                IsConnecting = false;
            }
            return result;
        }

        /// <summary>
        /// Guards _buffer and _expectedbuffersize, which the serial event thread, Handling and
        /// callers of SetActionParameters all use.
        /// </summary>
        private readonly object _locker = new object();
        private Queue<byte> _buffer = new Queue<byte>();
        private Queue<int> _expectedbuffersize = new Queue<int>();

        /// <summary>
        /// Конструктор COM клиента устройства сканирования,
        /// установка параметров COM порта 
        /// </summary>
        public ScanSystemCOMClient(string comport) : this(comport, DEFAULTWAITINGTIMEOUT)
        {
        }
        /// <summary>
        /// IsInitialized is set before the try, so any exception during setup turns it back to
        /// false and Connect then refuses to open the port.
        /// </summary>
        public ScanSystemCOMClient(string comport, int timeout)
        {
            IsInitialized = true;
            try
            {
                Name = "COM Client";
                Timeout = timeout;
                // A timeout of zero or below falls back to 3000 ms; for example, a timeout
                // argument of 0 makes every reply wait up to 3000 ms.
                if (Timeout <= 0)
                {
                    Timeout = DEFAULTWAITINGTIMEOUT;
                }

                _waitingdatatimer = new System.Timers.Timer(Timeout);
                _waitingdatatimer.Elapsed += WaitingDataTimerProcess;
                _waitingdatatimer.AutoReset = false;

                _comport = new SerialPort(comport, DEFAULTCOMBAUDRATE, DEFAULTCOMPARITY, DEFAULTCOMDATABITS, DEFAULTCOMSTOPBITS);
                if (_comport.IsOpen)
                {
                    _comport.Close();
                }
                _comport.DataReceived += DataReceivedHandle;
            }
            catch { IsInitialized = false; }
        }
        /// <summary>
        /// Конструктор COM клиента устройства сканирования
        /// с готовым COM портом (его параметры сохраняются)
        /// </summary>
        public ScanSystemCOMClient(SerialPort comport, int timeout) : this(comport.PortName, timeout)
        {
            // The chained constructor built a port with the same name; that port is disposed and
            // replaced by the caller's port, so the caller's baud rate and framing apply, and the
            // receive handler is attached to the new port.
            _comport.Dispose();
            _comport = comport;
            _comport.DataReceived += DataReceivedHandle;
        }

        /// <summary>
        /// Освобождает ресурсы устройства
        /// </summary>
        public override void Dispose()
        {
            // Timer and port are released here before base.Dispose, which calls this class's
            // StopAction and Disconnect through virtual dispatch.
            if (_waitingdatatimer != null)
            {
                // A new delegate over the same method and target compares equal, so this removes
                // the handler added in the constructor.
                _waitingdatatimer.Elapsed -= new System.Timers.ElapsedEventHandler(WaitingDataTimerProcess);
                _waitingdatatimer.Close();
                _waitingdatatimer.Dispose();
            }
            if (_comport != null)
            {
                if (_comport.IsOpen)
                    _comport.Close();
                _comport.DataReceived -= DataReceivedHandle;
                _comport.Dispose();
            }
            _buffer.Clear();
            _expectedbuffersize.Clear();

            base.Dispose();
        }

        /// <summary>
        /// Чтение из порта в буфер
        /// </summary>
        private void DataReceivedHandle(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            lock (_locker)
            {
                // Runs on the serial port's event thread and reads exactly the count available on
                // entry; bytes that arrive meanwhile wait for the next event.
                int sz = _comport.BytesToRead;
                for (int i = 0; i < sz; i++)
                {
                    _buffer.Enqueue((byte)_comport.ReadByte());
                }
            }
        }

        private void WaitingDataTimerProcess(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Reached when no full reply came within Timeout ms of the last write. Raising
            // IsConnecting makes CanConnect false, and Handling turns it back into IsConnected
            // true and IsConnecting false on its next pass.
            CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Нет ответа от устройства", Name));
            IsConnecting = true;
        }

        private void Handling()
        {
            // Polls continuously, without sleeping, for as long as the client is started.
            while (_isstarted)
            {
                byte[] res = new byte[0];
                lock (_locker)
                {
                    int sz = _buffer.Count;
                    // Only the size at the head of the queue is checked: with sizes 5 and 3 queued
                    // and 6 bytes buffered, 5 bytes go out as one event and 1 byte waits for two
                    // more.
                    if (_expectedbuffersize.Count > 0)
                        if (sz >= _expectedbuffersize.Peek())//проверка доступности расчетного буфера для выдачи пакета
                        {
                            // Any complete reply stops the timer, even one that answers an earlier
                            // write than the latest.
                            _waitingdatatimer.Stop();
                            int expectedsize = _expectedbuffersize.Dequeue();
                            res = new byte[expectedsize];
                            for (int i = 0; i < expectedsize; i++)
                            {
                                res[i] = _buffer.Dequeue();
                            }
                        }
                }
                // Raised after the lock is released, so a slow subscriber does not hold up the
                // serial receive handler.
                if (res.Length > 0)
                {
                    CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs
                    {
                        DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtBUFFER,
                        Data = res
                    });
                }
                // Clears the state left by WaitingDataTimerProcess.
                if (IsConnecting)
                {
                    IsConnected = true;
                    IsConnecting = false;
                }
            }
        }
    }
}
