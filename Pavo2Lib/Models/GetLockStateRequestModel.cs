/*
 * Builds a get-lock-state request: the lock function flag with its set/get byte marked get.
 */
using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models
{
    public class GetLockStateRequestModel : BasePacketModel
    {
        public GetLockStateRequestModel()
        {
            Data = Sdk.Sdk.DataFlags[(int)Function.Lock];

            Data[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdGet;
        }
    }
}
