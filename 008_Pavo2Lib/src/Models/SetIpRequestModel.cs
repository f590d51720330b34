using Pavo2Lib.Sdk;
using System.Collections.Generic;
using System.Net;

namespace Pavo2Lib.Models
{
    public class SetIpRequestModel : BasePacketModel
    {
        public SetIpRequestModel(string ip)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Ip]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            var v = new byte[4];
            // An unparsable string sends four zero bytes; an IPv6 address would add sixteen bytes
            // instead of four.
            if (IPAddress.TryParse(ip, out var address))
            {
                v = address.GetAddressBytes();
            }
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
