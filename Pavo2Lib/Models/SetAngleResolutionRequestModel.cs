/*
 * Builds a set request that follows the angle-resolution function flag with a 4-byte value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetAngleResolutionRequestModel : BasePacketModel
    {
        public SetAngleResolutionRequestModel(double angleResolution)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.AngleResolution]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;
            var v = new byte[4];
            // The resolution is sent as a big-endian int in hundredths of a degree, truncated
            // toward zero, so 0.25 becomes 25, bytes 00 00 00 19.
            BinaryPrimitives.WriteInt32BigEndian(v, (int)(angleResolution * 100));
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
