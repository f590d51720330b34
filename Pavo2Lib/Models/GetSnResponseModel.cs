/*
 * Decodes a serial number string from a response whose first four bytes match the serial function
 * flag.
 */
using Pavo2Lib.Sdk;
using System;
using System.Linq;

namespace Pavo2Lib.Models
{
    public class GetSnResponseModel : BasePacketModel
    {
        public string Serial { get; set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.Sn]);
            }
        }

        public override void ProcessData()
        {
            if (Data == null || !Data.Any() || Data.Length < 8) return;
            var param = Data.Skip(4).Take(4).ToArray();
            // Only bytes 4–7 are used, written as uppercase hex with the dashes removed, so 01 23
            // AB CD gives 0123ABCD.
            Serial = BitConverter.ToString(param).Replace("-", "");
        }

    }
}
