/*
 * Provides two drawing helpers. The first maps an index within a number of groups to a color on a
 * blue-to-green-to-red gradient. The second rasterizes 2D points into a bitmap, one pixel per
 * point, inside a border of offset pixels, and can save the result as PNG. For the points, it
 * finds the bounding box, sizes the bitmap from it, fills the background and writes point pixels
 * straight into the locked pixel memory.
 */
using Contracts;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using static Contracts.Tools.MathTools;

namespace Contracts.Tools
{
    public class DrawTools
    {
        public static System.Windows.Media.Color GetSpectrumColor(Int32 index, Int32 groupNumber)
        {
            // Part runs up to 255 and picks the gradient position. For index 0 of 2 groups, part
            // is floor(127.5) = 127, giving (0, 254, 1), almost pure green. For index 1 of 2, part
            // is 255, giving (254, 1, 0), almost pure red.
            var part = (Int32)Math.Floor((index + 1) * 255d / groupNumber);
            var red = (Byte)(part >= 128 ? (part - 128) * 2 : 0);
            var green = (Byte)(part < 128 ? part * 2 : 255 - (part - 128) * 2);
            var blue = (Byte)(part < 128 ? 255 - 2 * part : 0);

            return System.Windows.Media.Color.FromRgb(red, green, blue);
        }

        public static System.Windows.Media.Color[] GetSpectrumColors(Int32 colorCount)
        {
            // Entry i is index i of colorCount, so the last entry always has part 255, on the red
            // end.
            var result = new System.Windows.Media.Color[colorCount];
            for (int i = 0; i < colorCount; i++)
                result[i] = GetSpectrumColor(i, colorCount);
            return result;
        }

        public static void SavePointsToPng(string path, List<Point2D<Double>> points, System.Drawing.Color backgroundColor, System.Drawing.Color pointColor, int offset = 2)
        {
            // Null or empty input writes no file.
            if (points == null || points.Any() == false)
                return;

            // The bitmap is disposed after saving, because PointsToBitmap leaves ownership with
            // its caller.
            using (Bitmap bmp = PointsToBitmap(points, backgroundColor, pointColor, offset))
            {
                bmp.Save(path, ImageFormat.Png);
            }
        }

        public static unsafe Bitmap PointsToBitmap(List<MathTools.Point2D<Double>> points, System.Drawing.Color backgroundColor, System.Drawing.Color pointColor, int offset = 2)
        {
            if (points == null || points.Any() == false)
                return null;

            Double minPointX = Double.MaxValue;
            Double maxPointX = Double.MinValue;
            Double minPointY = Double.MaxValue;
            Double maxPointY = Double.MinValue;

            int count = points.Count();
            for (int i = 0; i < count; i++)
            {
                var px = points[i].X;
                var py = points[i].Y;
                if (minPointX > px)
                    minPointX = px;
                if (maxPointX < px)
                    maxPointX = px;

                if (minPointY > py)
                    minPointY = py;
                if (maxPointY < py)
                    maxPointY = py;
            }
            // Bounds are truncated before subtracting. For X from 2.3 to 5.9 with offset 2, the
            // width is (5 − 2) + 1 + 4 = 8 pixels.
            var Width = (Int32)maxPointX - (Int32)minPointX + 1 + 2 * offset;
            var Height = (Int32)maxPointY - (Int32)minPointY + 1 + 2 * offset;
            var bmp = new System.Drawing.Bitmap(Width, Height);

            using (var g = System.Drawing.Graphics.FromImage(bmp))
            {
                using (var brush = new System.Drawing.SolidBrush(backgroundColor))
                {
                    g.FillRectangle(brush, new System.Drawing.RectangleF(0, 0, bmp.Width, bmp.Height));
                    // The lock presents pixels in 24-bit layout, three bytes per pixel, and
                    // changes are written back by UnlockBits in the finally block.
                    var bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    try
                    {
                        byte* ptr = (byte*)bmpData.Scan0;
                        for (int i = 0; i < count; i++)
                        {
                            // The point is shifted by the minimum and then truncated, so X = 5.9
                            // with minimum 2.3 gives 3.6, which becomes column 3 and then column 5
                            // after the offset. Points that land on the same pixel overwrite each
                            // other.
                            var ix = (Int32)(points[i].X - minPointX);
                            var iy = (Int32)(points[i].Y - minPointY);
                            // Rows are Stride bytes apart, which can exceed three times Width
                            // because of row padding.
                            byte* pixel = ptr + (iy + offset) * bmpData.Stride + 3 * (ix + offset);
                            // In 24-bit memory the byte order is blue, green, red.
                            pixel[0] = pointColor.B;
                            pixel[1] = pointColor.G;
                            pixel[2] = pointColor.R;
                        }
                    }
                    finally
                    {
                        bmp.UnlockBits(bmpData);
                    }
                }
            }

            return bmp;
        }
    }
}
