/*
 * Decodes a scan-frame reply into polar points. Read, inherited from BasePacketModel, fills
 * Command and Data. IsValidCommand accepts only the reply code of the frame command. ProcessData
 * then parses Data: a big-endian header with reply type, start angle, resolution code and point
 * count, then the distances, then an optional flagged 9-byte timestamp. Each point pairs an
 * azimuth, stepped from StartAngle by AngularResolution, with its distance.
 */
using ILSF13Lib.Sdk;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace ILSF13Lib.Models
{
    /// <summary>
    /// Пакет, содержащий кадр сканирования и временную метку.
    /// </summary>
    public class GetFrameResponseModel : BasePacketModel
    {
        /// <summary>
        /// Корректность кода команды.
        /// </summary>
        public override bool IsValidCommand
        {
            get
            {
                if (Command == null || Command.Length < 2)
                {
                    return false;
                }

                // The reply code is the request code with 0x10 added to its first byte, wrapping
                // modulo 256, and the second byte unchanged. Only the first two bytes of Command
                // are compared.
                var cmd = new[] {
                    (byte)(Sdk.Sdk.GetFrameCommand[0] + 0x10),
                    Sdk.Sdk.GetFrameCommand[1]
                };
                return Command.Take(2).SequenceEqual(cmd);
            }
        }

        /// <summary>
        /// Стартовый угол (градусы).
        /// </summary>
        public float StartAngle { get; set; }

        /// <summary>
        /// Угловое разрешение (градусы).
        /// </summary>
        public float AngularResolution { get; set; }

        /// <summary>
        /// Список точек: смещение азимута по углу и расстояние.
        /// </summary>
        public List<Tuple<float, int>> Points { get; set; }

        /// <summary>
        /// Временная метка.
        /// </summary>
        public byte[] Timestamp { get; set; }

        /// <summary>
        /// Обработка данных ответа.
        /// </summary>
        public override void ProcessData()
        {
            // Points is reset before any check. A short or malformed payload therefore leaves an
            // empty list, not null and not points from an earlier call.
            Points = new List<Tuple<float, int>>();

            if (Data == null || Data.Length < 8)
            {
                return;
            }

            // Тип ответа: 0 - long data (4bytes);  1 - short data (2bytes)
            var replytype = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { Data[0], Data[1] });

            // StartAngle = Range (начало сектора).
            var rangebytes = new byte[] { Data[2], Data[3] };
            // The start angle is in hundredths of a degree as a signed 16-bit value: bytes 0xEE
            // 0x6C read as -4500, giving -45.0.
            StartAngle = BinaryPrimitives.ReadInt16BigEndian(rangebytes) / 100.0f;

            // AngularResolution
            // 02-1/4; 03-1/8; 04-1/10.
            var angularresolution = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { Data[4], Data[5] });
            // Codes other than 2, 3 and 4 leave AngularResolution at its previous value. On a
            // fresh packet that value is 0, so every point would share StartAngle.
            switch (angularresolution)
            {
                case 0x02:
                    AngularResolution = 0.25f;
                    break;
                case 0x03:
                    AngularResolution = 0.125f;
                    break;
                case 0x04:
                    AngularResolution = 0.1f;
                    break;
            }

            // Distance
            var distlength = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { Data[6], Data[7] });
            // Reply type 0 selects signed 4-byte distances; any other value selects unsigned
            // 2-byte distances.
            var distsize = replytype == 0 ? 4 : 2;
            // Rejects a count that the bytes after the 8-byte header cannot hold. With 20 bytes of
            // Data and 2-byte values, at most (20 - 8) / 2 = 6 points fit, so a count of 7 returns
            // with Points empty and StartAngle already set.
            if (distlength > (Data.Length - 8) / distsize)
            {
                return;
            }
            var dist = new List<int>();
            for (var k = 0; k < distlength; k++)
            {
                // Values start at offset 8 and step by distsize; both widths are big-endian.
                var val = distsize == 4
                    ? BinaryPrimitives.ReadInt32BigEndian(new byte[] { Data[8 + 4 * k], Data[8 + 4 * k + 1], Data[8 + 4 * k + 2], Data[8 + 4 * k + 3] })
                    : BinaryPrimitives.ReadUInt16BigEndian(new byte[] { Data[8 + 2 * k], Data[8 + 2 * k + 1] });
                dist.Add(val);
            }

            var azimuth = StartAngle;
            foreach (var d in dist)
            {
                Points.Add(new Tuple<float, int>(azimuth, d));

                // Azimuth grows by one resolution step per point: start -45 and step 0.25 give
                // -45, -44.75, -44.5 and so on.
                azimuth += AngularResolution;
            }

            // Timestamp
            var timestampindex = 8 + distsize * distlength;
            // When no byte follows the distances, there is no timestamp flag and Timestamp keeps
            // its previous value.
            if (timestampindex >= Data.Length)
            {
                return;
            }
            var timestampflag = Data[timestampindex];
            // A non-zero flag byte is followed by the timestamp. It is copied only when all 9
            // bytes after the flag lie inside Data.
            if (timestampflag > 0 && timestampindex + 9 < Data.Length)
            {
                Timestamp = new byte[]
                {
                    Data[timestampindex + 1], Data[timestampindex + 2], Data[timestampindex + 3],
                    Data[timestampindex + 4], Data[timestampindex + 5], Data[timestampindex + 6],
                    Data[timestampindex + 7], Data[timestampindex + 8], Data[timestampindex + 9],
                };
            }
        }
    }
}
