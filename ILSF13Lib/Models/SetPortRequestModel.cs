/*
 * Builds the port command: a 4-byte payload with the port in its last two bytes.
 */
using System.Buffers.Binary;

namespace ILSF13Lib.Models
{
    public class SetPortRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetPortCommand;

        public SetPortRequestModel(ushort port)
        {
            var portpart = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(portpart, port);

            Data = new byte[4];
            // Leading zero bytes pad the payload; port 4001 is sent as 00 00 0F A1.
            Data[0] = 0x00;
            Data[1] = 0x00;
            Data[2] = portpart[0];
            Data[3] = portpart[1];
        }
    }
}
