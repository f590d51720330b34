/*
 * Builds a get-IP request: the IP function flag with its set/get byte marked get.
 */
using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models
{
    public class GetIpRequestModel : BasePacketModel
    {
        public GetIpRequestModel()
        {
            Data = Sdk.Sdk.DataFlags[(int)Function.Ip];

            Data[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdGet;

        }
    }
}
