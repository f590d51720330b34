/*
 * Builds a set request that follows the outdoor-strengthen function flag with a 4-byte on/off
 * value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetOutdoorStrengthenStateRequestModel : BasePacketModel
    {
        public SetOutdoorStrengthenStateRequestModel(bool enabledOutdoorStrengthen)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.OutdoorStrengthen]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // Enabled is sent as 1 and disabled as 0. GetOutdoorStrengthenStateResponseModel reads
            // any positive value back as enabled.
            var enabled = enabledOutdoorStrengthen ? 1 : 0;
            var v = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(v, enabled);
            fun.AddRange(v);

            Data = fun.ToArray();
        }
    }
}
