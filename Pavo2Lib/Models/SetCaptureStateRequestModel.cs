/*
 * Builds a set request that follows the capture function flag with a 4-byte on/off value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetCaptureStateRequestModel : BasePacketModel
    {
        public SetCaptureStateRequestModel(bool isCaptured)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Capture]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // true is sent as 1 and false as 0, in a 4-byte big-endian field after the flag, so
            // true gives 00 00 00 01.
            var capture = isCaptured ? 1 : 0;
            var v = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(v, capture);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
