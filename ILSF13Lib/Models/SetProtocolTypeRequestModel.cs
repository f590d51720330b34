/*
 * Builds the protocol-type command with a single zero payload byte, giving a 16-byte packet.
 */
namespace ILSF13Lib.Models
{
    public class SetProtocolTypeRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetProtocolTypeCommand;

        public SetProtocolTypeRequestModel()
        {
            Data = new byte[1];
        }
    }
}
