/*
 * Contour with a time value and point lines that, unlike the other contour types, starts with no
 * lines at all.
 */
using System.Collections.Generic;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourSsc : IContour2D
    {
        public double Timestamp { get; set; }
        /// <summary>
        /// Item - line
        /// </summary>
        public List<List<Point2D>> Lines { get; set; }
        public ContourSsc()
        {
            Lines = new List<List<Point2D>>();
        }
    }
}
