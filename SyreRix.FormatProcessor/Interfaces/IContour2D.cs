/*
 * One profile of a sequence: a time value plus point lines, and most of the format code uses only
 * the first line.
 */
using System.Collections.Generic;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Interfaces
{
    public interface IContour2D
    {
        double Timestamp { get; set; }

        /// <summary>
        /// Item - line
        /// </summary>
        List<List<Point2D>> Lines { get; set; }
    }
}
