/*
 * Builds a get-serial request: the serial function flag with its set/get byte marked get.
 */
using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models
{
    public class GetSnRequestModel : BasePacketModel
    {
        public GetSnRequestModel()
        {
            Data = Sdk.Sdk.DataFlags[(int)Function.Sn];

            Data[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdGet;
        }
    }
}
