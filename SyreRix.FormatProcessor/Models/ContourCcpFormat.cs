/*
 * Reads and writes the CCP file and keeps timestamps in step when the base Reflect reverses the
 * contours. After the signature comes an int32 contour count. Each contour is a double time and a
 * ushort point count, then per point an int16 X, an int16 Y and one intensity byte, so each point
 * takes five bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourCcpFormat : ContourBaseFormat
    {
        public ContourCcpFormat()
        {
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("CCP  1.0"), 0);
            Tag = "CCP format";
        }

        public override void LoadFromFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                var signature = reader.ReadUInt64();
                // incompatible format
                if (signature != Signature)
                {
                    return;
                }
                Contours = new List<IContour2D>();
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var contour = new ContourCcp();
                    contour.Timestamp = reader.ReadDouble();
                    var length = reader.ReadUInt16();
                    for (var j = 0; j < length; j++)
                    {
                        var x = reader.ReadInt16();
                        var y = reader.ReadInt16();
                        var intensity = reader.ReadByte();
                        contour.Lines[0].Add(new Point2D(x, y, intensity));
                    }
                    Contours.Add(contour);
                }
            }
        }

        public override void SaveToFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Signature);
                var count = Contours.Count;
                // Contours that are not ContourCcp are skipped, so only the others are counted.
                writer.Write(Contours.OfType<ContourCcp>().Count());
                for (var i = 0; i < count; i++)
                {
                    if (Contours[i] is ContourCcp contourCcp)
                    {
                        writer.Write(contourCcp.Timestamp);
                        if (contourCcp.Lines.Count > 0)
                        {
                            // The ushort count limits a stored line to 65535 points.
                            var length = (ushort)contourCcp.Lines[0].Count;
                            writer.Write(length);
                            foreach (var point in contourCcp.Lines[0])
                            {
                                // Casting to short drops the fraction, so X 10.7 is saved as 10;
                                // values must fit from -32768 to 32767.
                                writer.Write((short)point.X);
                                writer.Write((short)point.Y);
                                writer.Write(point.Intensity);
                            }
                        }
                        else
                        {
                            // A contour with no lines is written with a zero count so that the
                            // record layout holds.
                            writer.Write((ushort)0);
                        }

                    }
                }
            }
        }

        public override void Reflect(ReflectionType reflectionType)
        {
            // For Z the base call has reversed the list; the timestamps are then given back in
            // their old order, so time still rises along the list.
            base.Reflect(reflectionType);
            if (Contours.Count == 0)
            {
                return;
            }

            if (reflectionType == ReflectionType.Z)
            {
                // For example, times 0, 1, 2 read 2, 1, 0 after the reversal, and index i takes
                // values[count - 1 - i], which gives 0, 1, 2 again while the point data stays
                // reversed.
                var values = Contours.Select(i => i.Timestamp).ToArray();
                var count = Contours.Count;
                for (var i = 0; i < count; i++)
                {
                    Contours[i].Timestamp = values[count - 1 - i];
                }
            }
        }
    }
}
