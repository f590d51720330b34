/*
 * Decodes the lock state from a response whose first four bytes match the lock function flag.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Linq;

namespace Pavo2Lib.Models
{
    public class GetLockStateResponseModel : BasePacketModel
    {
        public bool IsLocked { get; set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.Lock]);
            }
        }

        public override void ProcessData()
        {
            if (Data == null || !Data.Any() || Data.Length < 8) return;
            var param = Data.Skip(4).Take(4).ToArray();
            // The meaning is inverted: a big-endian 0 in bytes 4–7 means locked, and any other
            // value means unlocked. SetLockStateRequestModel uses the same mapping and sends 0 to
            // lock.
            IsLocked = BinaryPrimitives.ReadInt32BigEndian(param) == 0;
        }
    }
}
