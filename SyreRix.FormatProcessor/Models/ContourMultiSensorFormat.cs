/*
 * Reads and writes the multi-sensor file, which has no signature: a sensor header, then contour
 * records up to the end of the file. The header layout depends on the version given to the
 * constructor, which Processor takes from its parameter. Records follow the base format's record
 * layout, except that the time is stored in seconds and held here in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourMultiSensorFormat : ContourBaseFormat
    {
        /// <summary>
        /// Sets the size of the header's distance fields: 1 for ushort, 2 for int32; any other
        /// value leaves them out of the file.
        /// </summary>
        private readonly int _version;

        public ushort SectorAngle
        {
            get;
            set;
        }

        public int MinDistance
        {
            get;
            set;
        }

        public int MaxDistance
        {
            get;
            set;
        }

        public byte ThresholdWeight
        {
            get;
            set;
        }
        public double MaxDeltaSpeed
        {
            get;
            set;
        }
        public bool IsReversedDirection
        {
            get;
            set;
        }

        public ContourMultiSensorFormat(int version = 1)
        {
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("Multi-Sensor 1.0"), 0);
            Tag = "Multi-Sensor format";
            _version = version;
        }

        public override void LoadFromFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                // The header order must match SaveToFile: sector angle, the two distances,
                // threshold weight, a float max delta speed and a signed direction byte.
                SectorAngle = reader.ReadUInt16();
                // For example, version 1 reads 2 + 2 bytes of distance and version 2 reads 4 + 4,
                // so a file read with the wrong version shifts every later field.
                if(_version == 1)
                {
                    MinDistance = reader.ReadUInt16();
                    MaxDistance = reader.ReadUInt16();
                }
                else if(_version == 2)
                {
                    MinDistance = reader.ReadInt32();
                    MaxDistance = reader.ReadInt32();
                }
                ThresholdWeight = reader.ReadByte();
                MaxDeltaSpeed = reader.ReadSingle();
                // Any negative byte means reversed; zero and positive values mean forward.
                IsReversedDirection = reader.ReadSByte() < 0;
                Contours = new List<IContour2D>();

                // With no record count, reading stops at the first exception, normally at the end
                // of the stream. A half-read record is dropped, since it is added only when
                // complete.
                while (true)
                {
                    try
                    {
                        var contour = new ContourMultiSensor();
                        //Timestamp ms
                        contour.Timestamp = reader.ReadDouble() * 1000;
                        // For example, a stored 1.5 becomes 1500 above, and SaveToFile divides by
                        // 1000 to write 1.5 again.
                        var linesCount = reader.ReadUInt32();
                        contour.Lines = new List<List<Point2D>>();
                        for (var i = 0; i < linesCount; i++)
                        {
                            var line = new List<Point2D>();
                            var pointsCount = reader.ReadUInt32();
                            for (var p = 0; p < pointsCount; p++)
                            {
                                var x = reader.ReadDouble();
                                var y = reader.ReadDouble();
                                line.Add(new Point2D(x, y));
                            }
                            contour.Lines.Add(line);
                        }

                        Contours.Add(contour);
                    }
                    catch
                    {
                        return;
                    }
                }
            }
        }

        public override void SaveToFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(SectorAngle);
                if(_version == 1)
                {
                    // Version 1 casts the distances to ushort, so they must lie in 0 to 65535 to
                    // load back unchanged.
                    writer.Write((ushort)MinDistance);
                    writer.Write((ushort)MaxDistance);
                }
                else if(_version == 2)
                {
                    writer.Write(MinDistance);
                    writer.Write(MaxDistance);
                }
                writer.Write(ThresholdWeight);
                // Stored as a float, so the double may come back with less precision.
                writer.Write((float)MaxDeltaSpeed);
                // Written as -1 or 1, which the loader's sign test reads back.
                writer.Write((sbyte)(IsReversedDirection ? -1 : 1));
                var contoursCount = Contours.Count;
                for (var i = 0; i < contoursCount; i++)
                {
                    var contour = Contours[i];
                    // Only ContourMultiSensor items are written; other contour types are skipped.
                    if (contour is ContourMultiSensor multiSensor)
                    {
                        writer.Write(multiSensor.Timestamp / 1000);
                        var linesCount = multiSensor.Lines.Count;
                        // The count is written as an int, the same four bytes that the loader
                        // reads as uint32.
                        writer.Write(linesCount);
                        foreach (var line in contour.Lines)
                        {
                            var pointsCount = line.Count;
                            writer.Write(pointsCount);
                            foreach (var point in line)
                            {
                                writer.Write(point.X);
                                writer.Write(point.Y);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the header values between the tag and the contour lines.
        /// </summary>
        public override string ToString()
        {
            var result = $"{Tag}:";
            result += $"\nSectorAngle: {SectorAngle}, MinDistance: {MinDistance}, MaxDistance: {MaxDistance}, ThresholdWeight: {ThresholdWeight}, MaxDeltaSpeed: {MaxDeltaSpeed}, IsReversedDirection: {IsReversedDirection}";
            foreach (var item in Contours)
                result += $"\n{item}";
            return result;
        }
    }
}
