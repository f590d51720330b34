using System;

namespace Pavo2Lib.Model
{
    /// <summary>
    /// Модель сетевых параметров Pavo2
    /// </summary>
    public class Pavo2NetworkParametersModel
    {
        /// <summary>
        /// IP
        /// </summary>
        public String Ip { get; set; }

        /// <summary>
        /// Порт
        /// </summary>
        public UInt16 Port { get; set; }

        /// <summary>
        /// Создание обьекта модели параметров
        /// </summary>
        public Pavo2NetworkParametersModel()
        {
            // These are the values used when no network settings are supplied.
            this.Ip = "192.168.0.24"; //default
            this.Port = 2368; //default
        }

        /// <inheritdoc/>
        public override String ToString()
        {
            return $"IP: {this.Ip}, Port: {this.Port}";
        }
    }
}
