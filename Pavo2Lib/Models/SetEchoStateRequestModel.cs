/*
 * Builds a set request that follows the echo function flag with a 4-byte on/off value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetEchoStateRequestModel : BasePacketModel
    {
        public SetEchoStateRequestModel(bool enabledEcho)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Echo]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // Enabled is sent as 1 and disabled as 0, in a 4-byte big-endian field after the flag.
            var state = enabledEcho ? 1 : 0;
            var v = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(v, state);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
