/*
 * Recognises the exchange-mode reply. It reads the first payload byte as the mode, using the
 * request's encoding where 0x00 means active.
 */
using ILSF13Lib.Sdk;
using System.Linq;

namespace ILSF13Lib.Models
{
    public class SetExchangeModeResponseModel : BasePacketModel
    {
        public override bool IsValidCommand
        {
            get
            {
                if (Command == null || Command.Length < 2)
                {
                    return false;
                }

                // The reply code is the request's first byte plus 0x10.
                var cmd = new[]
                {
                    (byte)(Sdk.Sdk.SetExchangeModeCommand[0] + 0x10),
                    Sdk.Sdk.SetExchangeModeCommand[1]
                };
                return Command.Take(2).SequenceEqual(cmd);
            }
        }

        public bool IsActive { get; set; }

        public override void ProcessData()
        {
            // A missing or empty payload leaves IsActive unchanged.
            if (Data == null || !Data.Any())
            {
                return;
            }

            IsActive = Data[0] == 0x00;
        }
    }
}
