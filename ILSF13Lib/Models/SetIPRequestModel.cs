using System.Net;
using Contracts.Tools;

namespace ILSF13Lib.Models
{
    public class SetIPRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetIPCommand;

        public SetIPRequestModel(string ip)
        {
            // Неверная строка или адрес не IPv4 не отправляются: IPv4Bytes бросает FormatException.
            var ippart = NetworkTools.IPv4Bytes(ip);

            Data = new byte[4];
            Data[0] = ippart[0];
            Data[1] = ippart[1];
            Data[2] = ippart[2];
            Data[3] = ippart[3];
        }
    }
}
