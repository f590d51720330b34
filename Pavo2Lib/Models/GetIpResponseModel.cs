/*
 * Decodes the device IP address from a response whose first four bytes match the IP function flag.
 */
using Pavo2Lib.Sdk;
using System;
using System.Linq;

namespace Pavo2Lib.Models
{
    public class GetIpResponseModel : BasePacketModel
    {
        public string Ip { get; set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.Ip]);
            }
        }

        public override void ProcessData()
        {
            if (Data == null || !Data.Any() || Data.Length < 8) return;
            var param = Data.Skip(4).Take(4).ToArray();
            // Each of bytes 4–7 becomes a decimal octet, and the octets are joined by dots: bytes
            // C0 A8 01 0A give 192.168.1.10.
            Ip = param.Select(i => i.ToString()).Aggregate((a, b) => a + "." + b);
        }
    }
}
