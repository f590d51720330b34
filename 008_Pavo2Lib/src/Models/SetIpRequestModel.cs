using Pavo2Lib.Sdk;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Pavo2Lib.Models
{
    public class SetIpRequestModel : BasePacketModel
    {
        public SetIpRequestModel(string ip)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Ip]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // An unparsable string or an address other than IPv4 is not sent: Parse throws a
            // FormatException, as does this check, so the 4-byte field never holds a bogus address.
            var address = IPAddress.Parse(ip);
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new FormatException($"{ip}: an IPv4 address is required.");
            }
            var v = address.GetAddressBytes();
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
