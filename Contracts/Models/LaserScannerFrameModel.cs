using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Contracts.Tools;
using static Contracts.Tools.MathTools;

namespace Contracts.Models
{
    /// <summary>
    /// One scan in time order; Lines holds one list of points per scanner line, and a new frame
    /// starts with one empty line.
    /// </summary>
    public class LaserScannerFrameModel : ICloneable
    {
        public LaserScannerFrameModel()
        {
            Lines = new List<List<Point3D<double>>> { new List<Point3D<double>>() };

        }

        public Double Timestamp { get; set; }
        public List<List<Point3D<double>>> Lines { get; set; }

        /// <summary>
        /// Layout: timestamp, line count, then per line a point count and per point X, Y, Z only
        /// when there are several lines, and intensity.
        /// </summary>
        public byte[] ToBinary()
        {
            var buff = new byte[0];

            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(Timestamp);
                    var count = Lines.Count;
                    writer.Write(count);

                    for (int i = 0; i < count; i++)
                    {
                        var pointsCount = Lines[i].Count;
                        writer.Write(pointsCount);

                        for (int j = 0; j < pointsCount; j++)
                        {
                            writer.Write(Lines[i][j].X);
                            writer.Write(Lines[i][j].Y);

                            // Single-line frames omit Z, so FromBinary must use the same rule
                            // based on the line count.
                            if (count > 1)
                            {
                                writer.Write(Lines[i][j].Z);
                            }

                            writer.Write(Lines[i][j].Intensity);
                        }
                    }

                    // The stream is read back before the writer is disposed, since disposing it
                    // also closes the stream.
                    ms.Position = 0;
                    buff = new byte[ms.Length];
                    ms.Read(buff, 0, buff.Length);
                }
            }

            return buff;
        }

        public static LaserScannerFrameModel FromBinary(byte[] data)
        {
            var frame = new LaserScannerFrameModel();
            using (var ms = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(ms))
                {
                    frame = FromBinary(reader);
                }
            }

            return frame;
        }

        /// <summary>
        /// Reads the layout written by ToBinary; Z is 0 for single-line frames. Truncated data
        /// makes the reader throw.
        /// </summary>
        public static LaserScannerFrameModel FromBinary(BinaryReader br)
        {
            var frame = new LaserScannerFrameModel();
            frame.Timestamp = br.ReadDouble();
            int numLines = br.ReadInt32();
            List<List<Point3D<double>>> lines = new List<List<Point3D<double>>>();

            for (int i = 0; i < numLines; i++)
            {
                int numPoints = br.ReadInt32();
                var line = new List<Point3D<double>>();
                for (int j = 0; j < numPoints; j++)
                {
                    var x = br.ReadDouble();
                    var y = br.ReadDouble();
                    double z = 0;

                    if (numLines > 1)
                    {
                        z = br.ReadDouble();
                    }

                    byte intensity = br.ReadByte();
                    line.Add(new Point3D<double>(x, y, z, intensity));
                }

                lines.Add(line);
            }

            frame.Lines = new List<List<Point3D<double>>>(lines);

            return frame;
        }

#if WINDOWS
        /// <summary>
        /// A negative lineIndex draws all lines; nothing is written when there are no points.
        /// </summary>
        public void Save(string path, Color backgroundColor, Color pointColor, int offset = 2, int lineIndex = -1)
        {
            var points = new List<Point2D<double>>();
            var start = lineIndex < 0 ? 0 : lineIndex;
            var stop = lineIndex < 0 ? Lines.Count - 1 : lineIndex;

            for (int i = start; i <= stop; i++)
            {
                if (Lines[i].Any())
                {
                    foreach (var p in Lines[i])
                    {
                        points.Add(new Point2D<double>(p.X, p.Y, p.Intensity));
                    }
                }
            }

            if (points.Any())
            {
                DrawTools.SavePointsToPng(path, points, backgroundColor, pointColor, offset);
            }
        }
#endif

        /// <summary>
        /// Copies each line list, but the point objects themselves are shared with the source
        /// frame.
        /// </summary>
        public object Clone()
        {
            var frame = new LaserScannerFrameModel();
            frame.Timestamp = Timestamp;
            frame.Lines.Clear();

            var count = Lines.Count;
            for (int i = 0; i < count; i++)
            {
                frame.Lines.Add(new List<Point3D<double>>(Lines[i]));
            }
            return frame;
        }
    }
}
