/*
 * Decodes the intensity on/off state from a response whose first four bytes match the intensity
 * function flag.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Linq;

namespace Pavo2Lib.Models
{
    public class GetIntensityStateResponseModel : BasePacketModel
    {
        public bool EnabledIntensity { get; set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.Intensity]);
            }
        }

        public override void ProcessData()
        {
            if (Data == null || !Data.Any() || Data.Length < 8) return;
            var param = Data.Skip(4).Take(4).ToArray();
            // Bytes 4–7 form a big-endian int. Any positive value means enabled, so 0 or a
            // negative value reads as disabled.
            EnabledIntensity = BinaryPrimitives.ReadInt32BigEndian(param) > 0;
        }
    }
}
