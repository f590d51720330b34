/*
 * Decodes a frame payload into angle settings, a list of (intensity, distance) points and a
 * timestamp. IsValidData matches the first four bytes against the frame function flag. ProcessData
 * then reads big-endian fields at fixed offsets, and the 16-bit value at bytes 12–13 chooses the
 * point layout.
 */
using Pavo2Lib.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Buffers.Binary;

namespace Pavo2Lib.Models
{
    public class GetFrameResponseModel : BasePacketModel
    {
        public float AngleResolution { get; private set; }
        public float StartAngle { get; private set; }
        public float EndAngle { get; private set; }
        public List<Tuple<short, short>> Blocks { get; private set; }
        public int Timestamp { get; private set; }

        public override bool IsValidData
        {
            get
            {
                if (Data == null || Data.Length < 4) return false;
                var fun = Data.Take(4);
                return fun.SequenceEqual(Sdk.Sdk.DataFlags[(int)Function.Frame]);
            }
        }

        public override void ProcessData()
        {
            // Payloads shorter than 24 bytes leave every property, Blocks included, unchanged.
            if (Data == null || !Data.Any() || Data.Length < 24) return;

            // 12 13 model 
            var model = BinaryPrimitives.ReadInt16BigEndian(new byte[] { Data[12], Data[13] });

            // 14 - 15
            var v = new byte[] { Data[14], Data[15] };
            // Angles arrive as hundredths of a degree, so a raw 1000 gives 10.0.
            AngleResolution = BinaryPrimitives.ReadInt16BigEndian(v) / 100.0f;

            // 16 17
            v = new byte[] { Data[16], Data[17] };
            StartAngle = BinaryPrimitives.ReadInt16BigEndian(v) / 100.0f;

            // 18 19
            v = new byte[] { Data[18], Data[19] };
            EndAngle = BinaryPrimitives.ReadInt16BigEndian(v) / 100.0f;

            Blocks = new List<Tuple<short, short>>();
            // Value 0 means 4-byte points, intensity then distance. Any other value means 2-byte
            // points that hold distance only, with intensity left at 0.
            short step = model == 00 ? (short)4 : (short)2;
            // Example: a 1044-byte payload gives length 1004. With step 4 the loop reads bytes 20
            // to 1023, which is 251 points, and leaves the last 20 bytes unread.
            var length = Data.Length - 40;
            // Points start at byte 20 and end where the 20-byte closing part begins; reads past
            // the end throw and are caught per point so earlier points are kept.
            for (int i = 0; i < length; i += step)
            {
                try
                {
                    short intensity = 0;
                    short distance = 0;
                    if (model == 00)
                    {
                        intensity = BinaryPrimitives.ReadInt16BigEndian(new byte[] { Data[20 + i], Data[20 + i + 1] });
                        distance = BinaryPrimitives.ReadInt16BigEndian(new byte[] { Data[20 + i + 2], Data[20 + i + 3] });
                    }
                    else
                    {
                        distance = BinaryPrimitives.ReadInt16BigEndian(new byte[] { Data[20 + i], Data[20 + i + 1] });
                    }
                    Blocks.Add(new Tuple<short, short>(intensity, distance));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            // timestamp
            var timestamp = Data.Skip(Data.Length - 20).Take(4).ToArray();
            // The timestamp is the first four bytes of the closing 20-byte part, read big-endian.
            Timestamp = BinaryPrimitives.ReadInt32BigEndian(timestamp);
        }
    }

}
