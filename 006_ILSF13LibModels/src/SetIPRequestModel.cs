using System.Net;
using System.Net.Sockets;

namespace ILSF13Lib.Models
{
    public class SetIPRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetIPCommand;

        public SetIPRequestModel(string ip)
        {
            // Неверная строка или адрес не IPv4 не отправляются: Parse бросает FormatException.
            var address = IPAddress.Parse(ip);
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new FormatException($"{ip}: требуется адрес IPv4.");
            }
            var ippart = address.GetAddressBytes();

            Data = new byte[4];
            Data[0] = ippart[0];
            Data[1] = ippart[1];
            Data[2] = ippart[2];
            Data[3] = ippart[3];
        }
    }
}
