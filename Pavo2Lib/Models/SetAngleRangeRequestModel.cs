/*
 * Builds a set request that follows the angle-range function flag with a start angle and an end
 * angle.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetAngleRangeRequestModel : BasePacketModel
    {
        public SetAngleRangeRequestModel(double startAngle, double endAngle)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.AngleRange]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            var l = new byte[2];
            // Each angle goes out as a big-endian 16-bit count of hundredths of a degree,
            // truncated toward zero. For example, 45.678 becomes 4567, bytes 11 D7, and the end
            // angle follows in the same form.
            BinaryPrimitives.WriteInt16BigEndian(l, (short)(startAngle * 100));
            fun.AddRange(l);
            var r = new byte[2];
            BinaryPrimitives.WriteInt16BigEndian(r, (short)(endAngle * 100));
            fun.AddRange(r);

            Data = fun.ToArray();
        }
    }
}
