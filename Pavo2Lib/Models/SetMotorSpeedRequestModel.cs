/*
 * Builds a set request that follows the motor-speed function flag with the speed as a 4-byte
 * value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetMotorSpeedRequestModel : BasePacketModel
    {
        public SetMotorSpeedRequestModel(int motorSpeed)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.MotorSpeed]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;
            var v = new byte[4];
            // The speed is passed through as a big-endian int with no scaling, so 600 becomes 00
            // 00 02 58.
            BinaryPrimitives.WriteInt32BigEndian(v, motorSpeed);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
