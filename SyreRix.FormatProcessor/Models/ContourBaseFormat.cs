/*
 * Reads, writes and mirrors the generic contour file, and is the base for the BCP, CCP,
 * multi-sensor and SSC formats, which share its contour list and Reflect. A file is an eight-byte
 * signature followed by records up to the end of the file. Each record is a double time and a
 * uint32 line count, then per line a uint32 point count and X, Y doubles. Subclasses set Signature
 * in their own constructors, which run after this one, so the base load and save then use their
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourBaseFormat : IContour2DFormat
    {
        public ulong Signature { get; set; }
        public List<IContour2D> Contours { get; set; }
        public string Tag { get; set; } = string.Empty;

        public ContourBaseFormat()
        {
            // The eight ASCII bytes fill the ulong exactly.
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("BASE 1.0"), 0);
            Tag = "Universal format";
            Contours = new List<IContour2D>();
        }

        public virtual void LoadFromFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                // On a wrong signature the method returns before touching Contours, so the
                // previous list stays.
                if (reader.ReadUInt64() != Signature)
                {
                    return;
                }

                Contours = new List<IContour2D>();

                // Records carry no count, so reading goes on until the reader throws, normally at
                // the end of the stream. A record cut off midway is dropped, because it is added
                // only after it has been read whole. For example, a record with one line of two
                // points takes 8 + 4 + 4 + 2 × 16 = 48 bytes.
                while (true)
                {
                    try
                    {
                        var contour = new ContourBase()
                        {
                            Lines = new List<List<Point2D>>(),
                            Timestamp = reader.ReadDouble()
                        };

                        var linesCount = reader.ReadUInt32();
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

        public virtual void SaveToFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Signature);

                // Only ContourBase items are written; any other contour type is skipped without a
                // placeholder, so it is not there on reload.
                var contoursCount = Contours.Count;
                for (var i = 0; i < contoursCount; i++)
                {
                    var contour = Contours[i];
                    if (contour is ContourBase baseContour)
                    {
                        writer.Write(baseContour.Timestamp);
                        var linesCount = (uint)baseContour.Lines.Count;
                        writer.Write(linesCount);
                        foreach (var line in contour.Lines)
                        {
                            var pointsCount = (uint)line.Count;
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

        public virtual void Reflect(ReflectionType reflectionType)
        {
            if (Contours.Count == 0)
            {
                return;
            }

            // Z flips the time order by reversing the contour list itself; X and Y mirror
            // coordinates instead.
            if (reflectionType == ReflectionType.Z)
            {
                Contours.Reverse();
            }
            else
            {
                // The mirror line is the largest X or Y over the first lines of all contours. A
                // contour with no points yields double.MinValue, so it cannot be the largest.
                var maxValue = Contours.Select(i => 
                {
                    var max = double.MinValue;
                    if (i.Lines.Count > 0)
                    {
                        var line = i.Lines[0];
                        if (line.Count > 0)
                        {
                            max = line.Max(p => reflectionType == ReflectionType.X ? p.X : p.Y);
                        }
                    }

                    return max;
                }).Max();
                var count = Contours.Count;
                // Each coordinate becomes maxValue minus itself, so the largest lands on 0 and no
                // value goes below 0. For example, X values 2, 5 and 9 across the contours become
                // 7, 4 and 0.
                for (var i = 0; i < count; i++)
                {
                    var contour = Contours[i];
                    // New points keep the intensity. Lines after the first are not mirrored.
                    if (contour.Lines.Count > 0)
                        contour.Lines[0] = new List<Point2D>(contour.Lines[0].Select(p => new Point2D()
                        {
                            X = reflectionType == ReflectionType.X ? maxValue - p.X : p.X,
                            Y = reflectionType == ReflectionType.Y ? maxValue - p.Y : p.Y,
                            Intensity = p.Intensity,
                        }));
                    
                }
            }
        }

        /// <summary>
        /// Lists the tag, then one line per contour from that contour's own ToString.
        /// </summary>
        public override string ToString()
        {
            var result = $"{Tag}:";
            foreach (var item in Contours)
                result += $"\n{item}";
            return result;
        }
    }
}
