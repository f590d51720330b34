/*
 * Recognises the reply to the port command by its code; the caller checks Data[0] for the result.
 */
using ILSF13Lib.Sdk;
using System.Linq;

namespace ILSF13Lib.Models
{
    public class SetPortResponseModel : BasePacketModel
    {
        public override bool IsValidCommand
        {
            get
            {
                if (Command == null || Command.Length < 2)
                {
                    return false;
                }

                // The first byte is the command's plus 0x10; only two bytes of Command are
                // compared.
                var cmd = new[]
                {
                    (byte)(Sdk.Sdk.SetPortCommand[0] + 0x10),
                    Sdk.Sdk.SetPortCommand[1]
                };
                return Command.Take(2).SequenceEqual(cmd);
            }
        }
    }
}
