/*
 * Builds the angle-range command. Both angles go into a 4-byte payload, start then stop, each in
 * hundredths of a degree as a signed big-endian 16-bit value.
 */
using System.Buffers.Binary;

namespace ILSF13Lib.Models
{
    public class SetAngleRangeRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetAngleRangeCommand;

        public SetAngleRangeRequestModel(float startAngle, float stopAngle)
        {
            // The cast truncates toward zero: 12.345 gives 1234, and -45 gives -4500, bytes 0xEE
            // 0x6C. Angles beyond ±327.67 do not fit a short.
            var startVal = (short)(startAngle * 100);
            var startAnglePart = new byte[2];
            BinaryPrimitives.WriteInt16BigEndian(startAnglePart, startVal);

            var stopVal = (short)(stopAngle * 100);
            var stopAnglePart = new byte[2];
            BinaryPrimitives.WriteInt16BigEndian(stopAnglePart, stopVal);

            Data = new byte[4];
            Data[0] = startAnglePart[0];
            Data[1] = startAnglePart[1];
            Data[2] = stopAnglePart[0];
            Data[3] = stopAnglePart[1];
        }
    }
}
