/*
 * Decodes the motor speed from a response whose first four bytes match the motor-speed function
 * flag.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Linq;

namespace Pavo2Lib.Models
{
    public class GetMotorSpeedResponseModel : BasePacketModel
    {
        public int MotorSpeed { get; set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.MotorSpeed]);
            }
        }

        public override void ProcessData()
        {
            if (Data == null || !Data.Any() || Data.Length < 8) return;
            var param = Data.Skip(4).Take(4).ToArray();
            // Bytes 4–7 are read as a big-endian signed int with no scaling. A payload under 8
            // bytes leaves MotorSpeed at its previous value.
            MotorSpeed = BinaryPrimitives.ReadInt32BigEndian(param);
        }

    }
}
