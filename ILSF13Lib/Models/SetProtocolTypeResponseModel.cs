/*
 * Accepts a packet as a set-protocol-type reply when its first two bytes equal the command's, with
 * the first byte raised by 0x10.
 */
using System.Linq;
using ILSF13Lib.Sdk;

namespace ILSF13Lib.Models;

public class SetProtocolTypeResponseModel : BasePacketModel
{
    public override bool IsValidCommand
    {
        get
        {
            if (Command == null || Command.Length < 2)
                return false;
            
            // The byte cast wraps on overflow, so 0xF5 expects 0x05.
            byte[] expectedResponse = { (byte)(Sdk.Sdk.SetProtocolTypeCommand[0] + 0x10), Sdk.Sdk.SetProtocolTypeCommand[1] };
            return Command.Take(2).SequenceEqual(expectedResponse);
        }
    }
}
