using System;
using System.ComponentModel;

namespace Contracts
{
    /// <summary>
    /// Общий класс клиента реагирования на события от устройства,
    /// таких как DataReceived, ErrorRaised и др., включая обьявление самих событий.
    /// Конкретные классы клиента определяют методы Connect, StartAction и др.
    /// <para>Включает признаки состояния устройства: IsConnecting, IsConnected и др.</para>
    /// <seealso cref="AbstractNetworkServer"/>
    /// </summary>
    public abstract class AbstractNetworkClient : INotifyPropertyChanged, IClient, IDisposable
    {
        private string _name = "NetworkClient";
        /// <summary>
        /// Имя устройства/службы.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Были ли загружены в параметры клиента? Нужно перед вызовом Connect ().
        /// </summary>
        protected bool _isinitialized = false;
        /// <summary>
        /// Были ли загружены в параметры клиента? Нужно перед вызовом Connect ().
        /// </summary>
        public bool IsInitialized
        {
            get => _isinitialized;
            protected set { _isinitialized = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Было ли установлено соединение клиента с сервером для получения/передачи данных?
        /// </summary>
        protected bool _isconnected = false;
        /// <summary>
        /// Было ли установлено соединение клиента с сервером для получения/передачи данных?
        /// </summary>
        public bool IsConnected
        {
            // Raises CanConnect as well, because CanConnect reads IsConnected and a bound view
            // would otherwise keep a stale value.
            get => _isconnected;
            protected set { _isconnected = value; OnPropertyChanged(); OnPropertyChanged(nameof(CanConnect)); }
        }

        /// <summary>
        /// Был ли запущен автомат? Установление этого значения в значение 'true' требует наличие соединения клиента с сервером для получения/передачи данных.
        /// </summary>
        protected bool _isstarted = false;
        /// <summary>
        /// Был ли запущен автомат? Установление этого значения в значение 'true' требует наличие соединения клиента с сервером для получения/передачи данных.
        /// </summary>
        public bool IsStarted
        {
            get => _isstarted;
            protected set { _isstarted = value; OnPropertyChanged(); OnPropertyChanged(nameof(CanConnect)); }
        }

        /// <summary>
        /// Событие обьявляет о возникшей ошибке в дочернем классе.
        /// </summary>
        public event Events.ErrorRaisedEventHandler ErrorRaised;
        /// <summary>
        /// Событие обьявляет о получении входящего информационного пакета данных.
        /// </summary>
        public event Events.DataReceivedEventHandler DataReceived;

        /// <summary>
        /// Base version only flips IsConnected when CanConnect holds and still returns true when it
        /// does not; derived clients replace it with real I/O.
        /// </summary>
        public virtual bool Connect()
        {
            bool result = true;
            // CanConnect needs IsInitialized, so a client whose parameters were never loaded stays
            // disconnected here.
            if (CanConnect)
            {
                IsConnected = true;
            }
            return result;
        }

        #region Параметры установленного соединения
        /// <summary>
        /// Принимает параметры действий, вызываемых у дочерние устройства/сервиса.
        /// </summary>
        /// <param name="args">Массив объектов неограниченной длины. Может быть пуст, может включать значения разных типов.</param>
        /// <returns> true, если параметры установлены<br>false в противном случае</br> </returns>
        public virtual bool SetActionParameters(params object[] args)
        {
            _actionparams = args;
            return true;
        }
        /// <summary>
        /// Внутренний массив параметров действий, вызываемых у дочерние устройства/сервиса.
        /// </summary>
        protected object[] _actionparams = null;
        /// <summary>
        /// Возвращает параметры действий, вызываемых у дочерние устройства/сервиса.
        /// </summary>
        /// <param name="args">Ссылка на массив параметров, передаваемых конструкторам различных видов клиентов.</param>
        /// <returns> true, если получение параметров успешно<br>false в противном случае</br> </returns>
        public virtual bool GetActionParameters(ref object[] args)
        {
            args = _actionparams;
            return true;
        }
        /// <summary>
        /// Запускает автомат внутренних действий клиента.
        /// </summary>
        /// <returns> true, если запуск успешен<br>false в противном случае</br> </returns>
        public virtual bool StartAction()
        {
            bool result = true;
            if (!_isstarted && _isconnected)
            {
                IsStarted = true;
            }
            return result;
        }
        /// <summary>
        /// Останавливает выполнение автомата внутренних функций клиента.
        /// </summary>
        /// <returns> true, если остановка успешна<br>false в противном случае</br> </returns>
        public virtual bool StopAction()
        {
            bool result = true;
            if (_isstarted)
            {
                IsStarted = false;
            }
            return result;
        }
        /// <summary>
        /// Закрывает ранее открытое соединение клиента.
        /// </summary>
        /// <returns> true, если закрытие успешно<br>false в противном случае</br> </returns>
        public virtual bool Disconnect()
        {
            bool result = true;
            if (_isconnected)
            {
                IsConnected = false;
            }
            return result;
        }

        #region интерфейс IDisposable
        /// <summary>
        /// Останавливает автомат и закрывает соединение клиента.
        /// </summary>
        public virtual void Dispose()
        {
            StopAction();
            Disconnect();
        }
        #endregion
        #endregion

        #region интерфейс INotifyPropertyChanged
        /// <summary>
        /// Событие информирует об изменении какого либо свойства класса
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Метод формирует событие об изменении любого из его значений с помощью делегата PropertyChangedEventHandler
        /// выполнения.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
        /// <summary>
        /// Может ли устройства попробовать подключиться к удаленному серверу?
        /// </summary>
        public bool CanConnect => !IsConnecting && !IsConnected && IsInitialized;

        /// <summary>
        /// Выполняется ли сейчас подключение к удаленному серверу?
        /// </summary>
        protected bool _isconnecting = false;
        /// <summary>
        /// Выполняется ли сейчас подключение к удаленному серверу?
        /// </summary>
        public bool IsConnecting
        {
            get => _isconnecting;
            // Set around a connection attempt so that CanConnect is false while it runs and a
            // second Connect is refused.
            protected set
            {
                _isconnecting = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanConnect));
            }
        }


        /// <summary>
        /// Адрес удаленного хоста
        /// </summary>
        protected string _remotehost;
        /// <summary>
        /// Адрес удаленного хоста
        /// </summary>
        public string RemoteHost { get => _remotehost; protected set { _remotehost = value; OnPropertyChanged(); } }
        /// <summary>
        /// Порт, с которым устанавливать соединение
        /// </summary>
        protected int _remoteport;
        /// <summary>
        /// Порт, с которым устанавливать соединение
        /// </summary>
        public int RemotePort { get => _remoteport; protected set { _remoteport = value; OnPropertyChanged(); } }
        /// <summary>
        /// Время ожидания ответа от удаленного хоста перед разрывом соединения
        /// </summary>
        protected int _timeout;
        /// <summary>
        /// Время ожидания ответа от удаленного хоста перед разрывом соединения
        /// </summary>
        public int Timeout { get => _timeout; protected set { _timeout = value; OnPropertyChanged(); } }
        /// <summary>
        /// Вызов события обработчика полученного сообщения от сервера.
        /// </summary>
        protected void CallDataReceivedEvent(object sender, NetworkDataReceivedEventArgs e) =>
            DataReceived?.Invoke(sender, e);

        /// <summary>
        /// Вызов события обработчика полученного сообщения об ошибке.
        /// </summary>
        protected void CallErrorRaisedEvent(object sender, ErrorRaisedEventArgs e) => ErrorRaised?.Invoke(sender, e);
    }
}
