/*
 * Holds a list of contours, saves and loads them in a binary file, and can mirror them. A file
 * starts with an eight-byte signature. If the signature does not match, loading returns and leaves
 * Contours as it was. Otherwise Contours is replaced, and records are read until the stream ends.
 * Each record has a timestamp, a line count and, for each line, a point count followed by X and Y
 * doubles. Saving writes the same layout, but only for ContourBase entries. Subclasses override
 * these methods with their own signature and record layout.
 */
using Contracts.Enums;
using static Contracts.Tools.MathTools;

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace Contracts.Contours
{
    public class ContourBaseFormat : IContour2DFormat
    {
        #region Properties
        public ulong Signature { get; set; }

        public List<IContour2D> Contours { get; set; }

        public string Tag { get; set; } = string.Empty;
        #endregion

        #region .ctor
        public ContourBaseFormat()
        {
            // The eight ASCII characters supply exactly the eight bytes that ToUInt64 needs.
            // SaveToFile writes this value first, and LoadFromFile compares it first.
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("BASE 1.0"), 0);
            Tag = "Universal format";
            Contours = new List<IContour2D>();
        }
        #endregion

        #region Public methods
        public virtual void LoadFromFile(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (BinaryReader binaryReader = new BinaryReader(fileStream))
            {
                // A mismatched signature returns before Contours is replaced, so the previously
                // loaded contours stay.
                if (binaryReader.ReadUInt64() != Signature)
                    return;

                Contours = new List<IContour2D>();

                // The file stores no contour count, so the loop ends only through an exception.
                // Reading past the end, or any other read failure, drops the contour in progress
                // and keeps the ones already added.
                while (true)
                {
                    try
                    {
                        ContourBase contour = new ContourBase();
                        contour.Lines = new List<List<Point2D<double>>>();
                        contour.Timestamp = binaryReader.ReadDouble();
                        uint linescount = binaryReader.ReadUInt32();
                        for (int i = 0; i < linescount; i++)
                        {
                            List<Point2D<double>> points = new List<Point2D<double>>();
                            uint pointscount = binaryReader.ReadUInt32();
                            for (int j = 0; j < pointscount; j++)
                            {
                                double X = binaryReader.ReadDouble();
                                double Y = binaryReader.ReadDouble();
                                points.Add(new Point2D<double>(X, Y));
                            }
                            contour.Lines.Add(points);
                        }
                        Contours.Add(contour);
                    }
                    catch { return; }
                }
            }
        }

        public virtual void SaveToFile(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
            {
                binaryWriter.Write(Signature);

                int contourCount = Contours.Count;
                for (int i = 0; i < contourCount; i++)
                {
                    // Entries of any other contour type are skipped, so a reload can return fewer
                    // contours than were saved.
                    if (Contours[i] is not ContourBase contour)
                        continue;

                    binaryWriter.Write(contour.Timestamp);

                    uint linesCount = (uint)contour.Lines.Count;
                    binaryWriter.Write(linesCount);

                    foreach (var line in Contours[i].Lines)
                    {
                        uint pointsCount = (uint)(line.Count);
                        binaryWriter.Write(pointsCount);

                        foreach (var point in line)
                        {
                            binaryWriter.Write(point.X);
                            binaryWriter.Write(point.Y);
                        }
                    }
                }
            }
        }

        public virtual void Reflect(ReflectionType reflectionType)
        {
            if(Contours.Count==0)
                return;

            // For Z, only the order of the contours is reversed, and no point changes.
            if(reflectionType== ReflectionType.Z)
            {
                Contours.Reverse();
                return;
            }


            // Max is the largest chosen coordinate over the first line of each contour. For
            // example, first lines whose X maxima are 4 and 10 give 10. A contour with no lines,
            // or with an empty first line, contributes double.MinValue.
            double Max = Contours.Select(i =>
                {
                    double value = double.MinValue;
                    if (i.Lines.Count > 0)
                    {
                        var l = i.Lines[0];
                        if (l.Count > 0)
                            value = l.Max(p => reflectionType == ReflectionType.X ? p.X : p.Y );
                    }

                    return value;

                }).Max();

            int contoursCount = Contours.Count;
            for (int index = 0; index < contoursCount; index++)
            {
                var current = Contours[index];
                // Only the first line of each contour is mirrored, and any further lines keep
                // their coordinates.
                if (current.Lines.Count > 0)
                {
                    {
                        // Each point becomes Max minus its coordinate, so with Max 10 a value of 3
                        // becomes 7 and the largest value becomes 0. New points keep the
                        // intensity.
                        current.Lines[0] = new List<Point2D<double>>(current.Lines[0].Select(p => new Point2D<double>() { X = reflectionType == ReflectionType.X? Max - p.X : p.X, Y = reflectionType == ReflectionType.Y ? Max - p.Y : p.Y, Intensity = p.Intensity}));
                    }
                }
                
            }

        }
        #endregion

        #region Service
        public override string ToString()
        {
            // Gives the tag, then each contour's own text on a new line.
            string info = string.Format("{0}:", Tag);
            foreach (var contour in Contours)
                info += string.Format("\n{0}", contour);
            return info;
        }
        #endregion
    }
}
