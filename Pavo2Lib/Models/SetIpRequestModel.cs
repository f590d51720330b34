using Pavo2Lib.Sdk;
using System.Collections.Generic;
using System.Net;
using Contracts.Tools;

namespace Pavo2Lib.Models
{
    public class SetIpRequestModel : BasePacketModel
    {
        public SetIpRequestModel(string ip)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Ip]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // An unparsable string or an address other than IPv4 is not sent: IPv4Bytes throws a
            // FormatException, so the 4-byte field never holds a bogus address.
            var v = NetworkTools.IPv4Bytes(ip);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
