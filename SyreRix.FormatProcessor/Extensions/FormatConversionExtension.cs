/*
 * Turns any loaded contour format into a BCP one, so that ContourBcpFormat.SaveToFile can write
 * it. Each source contour becomes a ContourBcp with a running packet counter starting at 1 and the
 * gap to the previous timestamp in microseconds. It also gets a copy of the source's first line,
 * shifted so that its smallest X is 0. Timestamp stays unset, because the BCP loader rebuilds it
 * from the intervals.
 */
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Models;
using SyreRix.FormatProcessor.Shared;
using System.Collections.Generic;
using System.Linq;

namespace SyreRix.FormatProcessor.Extensions
{
    public static class FormatConversionExtension
    {
        public static ContourBcpFormat ToBcp(this IContour2DFormat format)
        {
            var result = new ContourBcpFormat
            {
                Contours = new List<IContour2D>()
            };
            // The interval stays 0 for the first contour. For example, timestamps 0.10 and 0.12
            // give 20000 for the second contour, and the BCP loader turns that back into 0.02
            // seconds.
            var frameInterval = 0;
            var counter = 0u;
            double timestamp = 0;
            foreach (var contour in format.Contours)
            {
                if (counter > 0)
                {
                    frameInterval = (int)Math.Round((contour.Timestamp - timestamp) * 1000000);
                }
                timestamp = contour.Timestamp;

                var contourBcp = new ContourBcp()
                {
                    PacketCounter = ++counter,
                    FrameInterval = (uint)frameInterval,
                };
                // A contour whose first line has no points stays empty.
                if (contour.Lines.Count > 0 && contour.Lines[0].Count > 0)
                {
                    var min = contour.Lines[0].Min(p => p.X);
                    foreach (var point in contour.Lines[0])
                    {
                        // Only X and Y are copied, so intensity drops to 0. The shift keeps X at 0
                        // or above for the ushort that the BCP writer stores; for example, X 12.5
                        // and 15 become 0 and 2.5.
                        contourBcp.Lines[0].Add(new Point2D() { X = point.X - min, Y = point.Y });
                    }
                }
                result.Contours.Add(contourBcp);
            }

            return result;
        }
    }
}
