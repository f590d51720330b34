/*
 * Converts a bitmap with 32 bits per pixel into a new 24-bit RGB bitmap. Both bitmaps are locked,
 * and the first three bytes of every source pixel are copied into the result while the fourth is
 * dropped. A bitmap of any other depth is returned as the same instance, and null is returned as
 * null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Contracts.Extensions
{
    public static class ImageExtension
    {
        /// <summary>
        /// Удаление альфа канала с изображения.
        /// </summary>
        public static Bitmap RemoveAlpha(this Bitmap source)
        {
            Bitmap result = null;

            if (source == null)
                return result;

            // Every 32-bit format takes this path; premultiplied colour bytes are copied
            // unchanged.
            if (Image.GetPixelFormatSize(source.PixelFormat) != 32)
                return source;

            result = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);

            Rectangle r = new Rectangle(0, 0, source.Width, source.Height);

            BitmapData sourceData = source.LockBits(r, ImageLockMode.ReadWrite, source.PixelFormat);
            BitmapData resultData = result.LockBits(r, ImageLockMode.ReadWrite, result.PixelFormat);

            IntPtr sourcePtr = sourceData.Scan0;
            IntPtr resultPtr = resultData.Scan0;

            // Stride is the row length in bytes including padding, and 24-bit rows are padded to a
            // multiple of four bytes. Example: a width of 3 gives a result stride of 12 rather
            // than 9.
            int sourceBytesCount = sourceData.Stride * source.Height;
            int resultBytesCount = resultData.Stride * result.Height;
            
            byte[] sourceBuffer = new byte[sourceBytesCount];
            byte[] resultBuffer = new byte[resultBytesCount];

            Marshal.Copy(sourcePtr, sourceBuffer, 0, sourceBytesCount);
            // Reading the result buffer first keeps its padding bytes intact when the whole buffer
            // is written back.
            Marshal.Copy(resultPtr, resultBuffer, 0, resultBytesCount);

            for (int row = 0; row < source.Height; row++)
            {
                for (int col = 0; col < source.Width; col++)
                {
                    // Both offsets address the same pixel, with four bytes per source pixel and
                    // three per result pixel, and each row starting at its own stride.
                    int i = row * sourceData.Stride + col * 4;
                    int j = row * resultData.Stride + col * 3;
                    resultBuffer[j] = sourceBuffer[i];
                    resultBuffer[j + 1] = sourceBuffer[i + 1];
                    resultBuffer[j + 2] = sourceBuffer[i + 2];
                }
            }

            Marshal.Copy(resultBuffer, 0, resultPtr, resultBytesCount);

            // Both bitmaps are unlocked before returning; the source is not disposed and stays
            // with the caller.
            result.UnlockBits(resultData);
            source.UnlockBits(sourceData);

            return result;
        }
    }
}
