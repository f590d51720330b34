using System;
using System.ComponentModel;
namespace Contracts
{
    /// <summary>
    /// Общий класс сервера, обеспечивающий вызовом событий DataReceived, ErrorRaised и др.
    /// Включает признак состояния IsStarted.
    /// <seealso cref="AbstractNetworkClient"/>
    /// </summary>
    public abstract class AbstractNetworkServer : INotifyPropertyChanged, IServer
    {
        /// <summary>
        /// Default name is the same as the client's, so logs cannot tell the two apart until Name
        /// is set.
        /// </summary>
        private string _name = "NetworkClient";
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        #region Признаки состояния устройства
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
            // Raises CanConnect by string, though this class defines no such property; listeners
            // must simply ignore it.
            protected set { _isstarted = value; OnPropertyChanged(); OnPropertyChanged("CanConnect"); }
        }
        /// <summary>
        /// Событие обрабатывает (уведомляет о) закрытия подключенного сокета.
        /// </summary>
        public EventHandler ConnectionLostEvent;

        /// <summary>
        /// Событие обрабатывает (уведомляет о) возникшей ошибке в классе потомке.
        /// </summary>
        public event Events.ErrorRaisedEventHandler ErrorRaised;
        /// <summary>
        /// Событие обрабатывает (уведомляет о) поступлении новых данных.
        /// </summary>
        public event Events.DataReceivedEventHandler DataReceived;
        #endregion
        /// <summary>
        /// Вызов события обработчика полученного сообщения от сервера.
        /// </summary>
        protected void CallDataReceivedEvent(object sender, NetworkDataReceivedEventArgs e) =>
            DataReceived?.Invoke(sender, e);
        /// <summary>
        /// Вызов события обработчика полученного сообщения.
        /// </summary>
        protected void CallErrorRaisedEvent(object sender, ErrorRaisedEventArgs e) => ErrorRaised?.Invoke(sender, e);

        #region Параметры установленного соединения
        /// <summary>
        /// На каком порту принимаются входящие подключения
        /// </summary>
        protected int _localport;
        /// <summary>
        /// На каком порту принимаются входящие подключения
        /// </summary>
        public int LocalPort { get => _localport; protected set { _localport = value; OnPropertyChanged(); } }
        /// <summary>
        /// Время ожидания ответа от удаленного хоста перед разрывом соединения
        /// </summary>
        protected int _timeout;
        /// <summary>
        /// Время ожидания ответа от удаленного хоста перед разрывом соединения
        /// </summary>
        public int Timeout { get => _timeout; protected set { _timeout = value; OnPropertyChanged(); } }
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
    }
}
