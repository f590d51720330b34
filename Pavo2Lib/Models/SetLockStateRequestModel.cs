/*
 * Builds a set request that follows the lock function flag with a 4-byte lock value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetLockStateRequestModel : BasePacketModel
    {
        public SetLockStateRequestModel(bool isLocked)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Lock]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // The mapping is inverted: locking sends 0 and unlocking sends 1.
            // GetLockStateResponseModel reads the value back with the same meaning.
            var lockState = isLocked ? 0 : 1;
            var v = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(v, lockState);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
