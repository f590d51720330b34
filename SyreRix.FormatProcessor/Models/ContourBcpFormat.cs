/*
 * Reads and writes the BCP packet file and adds packet-counter handling to the base Reflect. After
 * the signature comes an int32 packet count. Each packet is the counter, interval, delta and
 * calibration, then a ushort point count and ushort X, Y pairs. Only the first line of each
 * contour is stored, and timestamps are rebuilt from the intervals on load.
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
    public class ContourBcpFormat : ContourBaseFormat
    {
        public ContourBcpFormat()
        {
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("BEEF 1.0"), 0);
            Tag = "BCP format";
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
                double timestamp = 0;
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    // The constructor's empty first line receives the points.
                    var contour = new ContourBcp();
                    contour.PacketCounter = reader.ReadUInt32();
                    contour.FrameInterval = reader.ReadUInt32();
                    contour.Delta = reader.ReadSingle();
                    contour.Calibration = reader.ReadUInt16();
                    var length = reader.ReadUInt16();
                    for (var j = 0; j < length; j++)
                    {
                        var x = reader.ReadUInt16();
                        // Y is stored doubled, so half steps survive.
                        var y = reader.ReadUInt16() / 2.0;
                        contour.Lines[0].Add(new Point2D(x, y));
                    }
                    // The interval of a contour is the gap back to the previous one, as ToBcp
                    // writes it. For example, 20000 gives 0.02 seconds later.
                    timestamp += contour.FrameInterval / 1000000.0;
                    contour.Timestamp = timestamp;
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
                // Contours that are not ContourBcp are skipped, so only the others are counted.
                writer.Write(Contours.OfType<ContourBcp>().Count());
                for (var i = 0; i < count; i++)
                {
                    if (Contours[i] is ContourBcp contourBcp)
                    {
                        writer.Write(contourBcp.PacketCounter);
                        writer.Write(contourBcp.FrameInterval);
                        writer.Write(contourBcp.Delta);
                        writer.Write(contourBcp.Calibration);
                        if (contourBcp.Lines.Count > 0)
                        {
                            // The point count is a ushort, so a line can hold at most 65535 points
                            // to be stored whole.
                            var length = (ushort)contourBcp.Lines[0].Count;
                            writer.Write(length);
                            foreach (var point in contourBcp.Lines[0])
                            {
                                // X is cut to a whole ushort, and Y is doubled before the cut, so
                                // Y keeps only half steps. For example, Y 3.5 is stored as 7 and
                                // loads back as 3.5, while 3.25 becomes 6 and loads as 3. X must
                                // lie in 0 to 65535, and ToBcp helps with that by shifting the
                                // smallest X to 0.
                                writer.Write((ushort)point.X);
                                writer.Write((ushort)(point.Y * 2));
                            }
                        }
                        else
                        {
                            // A zero count keeps the packet layout whole for a contour with no
                            // lines.
                            writer.Write((ushort)0);
                        }
                        
                    }
                }
            }
        }

        public override void Reflect(ReflectionType reflectionType)
        {
            // For Z the base call has already reversed the list, so only the counters are put back
            // in rising order here.
            base.Reflect(reflectionType);
            if (Contours.Count == 0)
            {
                return;
            }

            if (reflectionType == ReflectionType.Z)
            {
                // Every contour must be a ContourBcp, because Cast throws otherwise. For example,
                // counters 1, 2, 3 read 3, 2, 1 after the reversal, and index i takes values[count
                // - 1 - i], which gives 1, 2, 3 again.
                var values = Contours.Cast<ContourBcp>().Select(i => i.PacketCounter).ToArray();
                var count = Contours.Count;
                for (var i = 0; i < count; i++)
                {
                    var contour = Contours[i] as ContourBcp;
                    contour.PacketCounter = values[count - 1 - i];
                }
            }
        }
    }
}
