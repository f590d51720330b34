/*
 * Builds the rotation command by converting a speed to an interval of 1000 / speed, sent as a
 * big-endian 32-bit payload.
 */
using ILSF13Lib.Sdk;
using System.Buffers;
using System.Buffers.Binary;

namespace ILSF13Lib.Models
{
    public class SetRotateSpeedRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetRotateSpeedCommand;

        public SetRotateSpeedRequestModel(ushort rotateSpeed)
        {
            uint updateinterval = 0;
            if (rotateSpeed > 0)
            {
                // Integer division: 50 gives 20 and 30 gives 33. Speeds above 1000 give 0, and a
                // speed of 0 is sent as 0.
                updateinterval = (uint)(1000 / rotateSpeed);
            }

            var span = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(span, updateinterval);
            Data = span;
        }
    }
}
