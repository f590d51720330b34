/*
 * Decodes the outdoor-strengthen on/off state from a response whose first four bytes match that
 * function's flag.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Linq;

namespace Pavo2Lib.Models
{
    public class GetOutdoorStrengthenStateResponseModel : BasePacketModel
    {
        public bool EnabledOutdoorStrengthen { get; set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.OutdoorStrengthen]);
            }
        }

        public override void ProcessData()
        {
            if (Data == null || !Data.Any() || Data.Length < 8) return;
            var param = Data.Skip(4).Take(4).ToArray();
            // Bytes 4–7 form a big-endian int. Only a positive value counts as enabled; 0 or a
            // negative value reads as disabled.
            EnabledOutdoorStrengthen = BinaryPrimitives.ReadInt32BigEndian(param) > 0;
        }
    }
}
