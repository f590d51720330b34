namespace LSD102ALib.Models
{
    /// <summary>
    /// Модель сетевых параметров LSD102A; новые значения устройство применяет после перезапуска
    /// </summary>
    public class LSD102ANetworkParametersModel
    {
        /// <summary>
        /// IP
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// Порт TCP
        /// </summary>
        public ushort Port { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"IP: {Ip}, Port: {Port}";
        }
    }
}
