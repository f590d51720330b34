/*
 * Parses the scanner's configuration reply. IsValidCommand matches the reply code of the
 * configuration query. ProcessData reads a 12-byte big-endian layout: protocol and exchange bytes,
 * a 4-byte frame interval, start and stop angles in hundredths of a degree, then two more bytes.
 */
using ILSF13Lib.Sdk;
using System;
using System.Buffers.Binary;
using System.Linq;

namespace ILSF13Lib.Models
{
    public class GetScannerConfigResponseModel : BasePacketModel
    {
        public override bool IsValidCommand
        {
            get
            {
                if (Command == null || Command.Length < 2)
                {
                    return false;
                }

                // The reply code is the query code with 0x10 added to its first byte and the
                // second byte unchanged.
                var cmd = new[]
                {
                    (byte)(Sdk.Sdk.GetScannerConfigCommand[0] + 0x10),
                    Sdk.Sdk.GetScannerConfigCommand[1]
                };
                return Command.Take(2).SequenceEqual(cmd);
            }
        }

        public byte ProtocolType { get; set; }

        public byte ExchangeType { get; set; }

        public uint FrameInterval { get; set; }

        public float StartAngle { get; set; }

        public float StopAngle { get; set; }

        public byte[] Timestamp { get; set; }

        public override void ProcessData()
        {
            // Fewer than 12 bytes leaves every property at its prior value.
            if (Data == null || Data.Length < 12)
            {
                return;
            }

            ProtocolType = Data[0];
            ExchangeType = Data[1];
            var periodspan = new byte[] { Data[2], Data[3], Data[4], Data[5] };
            FrameInterval = BinaryPrimitives.ReadUInt32BigEndian(periodspan);
            var startanglespan = new byte[] { Data[6], Data[7] };
            StartAngle = BinaryPrimitives.ReadInt16BigEndian(startanglespan) / 100.0f;
            var stopanglespan = new byte[] { Data[8], Data[9] };
            // Signed hundredths of a degree: 22500 becomes 225.0.
            StopAngle = BinaryPrimitives.ReadInt16BigEndian(stopanglespan) / 100.0f;
            var light = Data[10];
            var status = Data[11];
        }
    }
}
