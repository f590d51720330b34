/*
 * Builds the exchange-mode command with a single payload byte.
 */
using ILSF13Lib.Sdk;

namespace ILSF13Lib.Models
{
    public class SetExchangeModeRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.SetExchangeModeCommand;

        public SetExchangeModeRequestModel(bool isActive = true)
        {
            Data = new byte[1];
            // Inverted encoding: active is 0x00, inactive is 0x01.
            Data[0] = (byte)(isActive ? 0x00 : 0x01);
        }
    }
}
