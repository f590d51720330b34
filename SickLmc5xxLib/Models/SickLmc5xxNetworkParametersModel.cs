namespace SickLmc5xxLib.Models
{
    /// <summary>
    /// Address and port of the device; the defaults are returned by GetNetworkParameters when a
    /// reply is missing or malformed.
    /// </summary>
    public class SickLmc5xxNetworkParametersModel
    {
        #region Поля, Свойства

        /// <summary>
        /// IP-адрес сканера
        /// По умолчанию 192.168.0.101
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// TCP-порт сканера
        /// По умолчанию 2112
        /// </summary>
        public ushort Port { get; set; }

        #endregion

        #region Конструктор

        public SickLmc5xxNetworkParametersModel()
        {
            // Kept as text; SetNetworkParameters validates it with IPAddress.TryParse before
            // sending.
            Ip = "192.168.0.101";
            Port = 2112;
        }

        /// <summary>
        /// Перегрузка ToString
        /// </summary>
        /// <returns>Строка с параметрами</returns>
        public override string ToString()
        {
            return $"IP: {Ip}, Port: {Port}";
        }

        #endregion
    }
}
