/*
 * Accepts a packet as a set-rotate-speed reply when its first two bytes equal the command's, with
 * the first byte raised by 0x10.
 */
using System.Linq;
using ILSF13Lib.Sdk;

namespace ILSF13Lib.Models;

public class SetRotateSpeedResponseModel : BasePacketModel
{
    public override bool IsValidCommand
    {
        get
        {
            if (Command == null || Command.Length < 2)
                return false;
            
            byte[] expectedResponse = { (byte)(Sdk.Sdk.SetRotateSpeedCommand[0] + 0x10), Sdk.Sdk.SetRotateSpeedCommand[1] };
            // Only the two leading bytes are compared, so any payload after them is ignored.
            return Command.Take(2).SequenceEqual(expectedResponse);
        }
    }
}
