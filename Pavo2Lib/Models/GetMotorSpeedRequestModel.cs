/*
 * Builds a get-motor-speed request: the motor-speed function flag with its set/get byte marked
 * get.
 */
using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models
{
    public class GetMotorSpeedRequestModel : BasePacketModel
    {
        public GetMotorSpeedRequestModel()
        {
            Data = Sdk.Sdk.DataFlags[(int)Function.MotorSpeed];

            Data[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdGet;
        }
    }
}
