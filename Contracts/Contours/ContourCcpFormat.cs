/*
 * Reads and writes contours in the CCP binary layout. After the same kind of signature check, the
 * file holds an Int32 contour count. Each contour then has a double timestamp, a UInt16 point
 * count and, for each point, Int16 X, Int16 Y and a byte of intensity. All points of a contour are
 * loaded into its single first line. Saving writes this layout for ContourCcp entries only, and
 * Reflect uses the base implementation.
 */
using Contracts.Enums;
using static Contracts.Tools.MathTools;

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Contracts.Contours
{
    public class ContourCcpFormat : ContourBaseFormat
    {
        public ContourCcpFormat() : base()
        {
            // Replaces the base signature, so this loader returns without loading for files saved
            // in the base format.
            Signature = BitConverter.ToUInt64(Encoding.ASCII.GetBytes("CCP  1.0"), 0);
            Tag = "CCP format";
        }

        public override void LoadFromFile(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (BinaryReader binaryReader = new BinaryReader(fileStream))
            {
                if (binaryReader.ReadUInt64() != Signature)
                    return;

                Contours = new List<IContour2D>();
                // The count is stored up front, and no exception is caught. A truncated file
                // therefore throws out of LoadFromFile instead of stopping quietly.
                int contourCount = binaryReader.ReadInt32();

                for (int i = 0; i < contourCount; i++)
                {
                    ContourCcp contour = new ContourCcp();
                    contour.Timestamp = binaryReader.ReadDouble();
                    ushort nPoints = binaryReader.ReadUInt16();
                    for (int j = 0; j < nPoints; j++)
                    {
                        short X = binaryReader.ReadInt16();
                        short Y = binaryReader.ReadInt16();
                        byte I = binaryReader.ReadByte();
                        // The Int16 coordinates and the byte intensity are widened to double for
                        // the shared point type.
                        contour.Lines[0].Add(new Point2D<double>(X, Y, I));
                    }
                    Contours.Add(contour);
                }
            }
        }

        public override void SaveToFile(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
            {
                binaryWriter.Write(Signature);
                int contourCount = Contours.Count;
                // The count written is of the CCP contours only, as the others are skipped below.
                binaryWriter.Write(Contours.Count(c => c is ContourCcp));
                for (int i = 0; i < contourCount; i++)
                {
                    if (Contours[i] is not ContourCcp contour)
                        continue;

                    binaryWriter.Write(contour.Timestamp);

                    if (contour.Lines.Count > 0)
                    {
                        // Only the first line is written, and any further lines are not saved.
                        ushort nPoints = (ushort)contour.Lines[0].Count;
                        binaryWriter.Write(nPoints);

                        foreach (var point in contour.Lines[0])
                        {
                            // Casting to short drops the fraction, so a reflected X of 3.7 is
                            // saved and read back as 3.
                            binaryWriter.Write((short)point.X);
                            binaryWriter.Write((short)point.Y);
                            binaryWriter.Write((byte)point.Intensity);
                        }
                    }
                    else
                        binaryWriter.Write((ushort)0);
                }
            }
        }

        public override void Reflect(ReflectionType reflectionType)
        {
            base.Reflect(reflectionType);
        }
    }
}
