/*
 * Builds a set request that follows the intensity function flag with a 4-byte on/off value.
 */
using Pavo2Lib.Sdk;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Pavo2Lib.Models
{
    public class SetIntensityStateRequestModel : BasePacketModel
    {
        public SetIntensityStateRequestModel(bool enabledIntensity)
        {
            var fun = new List<byte>();
            fun.AddRange(Sdk.Sdk.DataFlags[(int)Function.Intensity]);
            fun[Sdk.Sdk.CmdSetGetIndex] = Sdk.Sdk.CmdSet;

            // Enabled is sent as 1 and disabled as 0. GetIntensityStateResponseModel reads any
            // positive value back as enabled.
            var intensity = enabledIntensity ? 1 : 0;
            var v = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(v, intensity);
            fun.AddRange(v);

            Data = fun.ToArray();
        }

    }
}
