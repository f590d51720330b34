using System.Net;

namespace ILSF13Lib.Models
{
    public class SetIPRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetIPCommand;

        public SetIPRequestModel(string ip)
        {
            var ippart = new byte[4];

            if (IPAddress.TryParse(ip, out IPAddress address))
            {
                ippart = address.GetAddressBytes();
            }

            Data = new byte[4];
            Data[0] = ippart[0];
            Data[1] = ippart[1];
            Data[2] = ippart[2];
            Data[3] = ippart[3];
        }
    }
}
