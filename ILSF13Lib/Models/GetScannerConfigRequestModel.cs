/*
 * Scanner-configuration query: only the command code is sent, with no payload.
 */
using ILSF13Lib.Sdk;

namespace ILSF13Lib.Models
{
    public class GetScannerConfigRequestModel : BasePacketModel
    {
        public override byte[] Command => Sdk.Sdk.GetScannerConfigCommand;
    }
}
