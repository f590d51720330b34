/*
 * Builds a set request that follows the port function flag with the port number.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetPortRequestModel : BasePacketModel
    {
        public SetPortRequestModel(ushort port)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Port]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            var v = new byte[4];
            // The 16-bit port is widened to a 4-byte big-endian int, so 8080 becomes 00 00 1F 90.
            BinaryPrimitives.WriteInt32BigEndian(v, port);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
