/*
 * Network settings read from or written to the scanner; the constructor values are what a
 * timed-out read returns.
 */
namespace XTL302Lib.Models
{
    public class XTL302NetworkParametersModel
    {
        public string Ip { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public ushort Port { get; set; }

        public XTL302NetworkParametersModel()
        {
            Ip = "192.168.0.101";
            Mask = "255.255.255.0";
            Gateway = "192.168.0.67";
            Port = 65530;
        }

        /// <summary>
        /// One-line summary of all four settings.
        /// </summary>
        public override string ToString()
        {
            return string.Format("IP: {0}, Mask: {1}, Gateway: {2}, Port: {3}", Ip, Mask, Gateway, Port);
        }
    }
}
