/*
 * Plain contour used by the base binary format; it holds a time value and point lines and prints
 * its total point count.
 */
using System.Collections.Generic;
using System.Linq;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourBase : IContour2D
    {
        public double Timestamp { get; set; }

        /// <summary>
        /// Item - line
        /// </summary>
        public List<List<Point2D>> Lines { get; set; }

        public ContourBase()
        {
            // Starts with one empty line so that Lines[0] can be filled at once; LoadFromFile
            // replaces the list with one built from the file.
            Lines = new List<List<Point2D>>() { new List<Point2D>() };
        }

        public override string ToString()
        {
            var count = 0;
            if (Lines.Count > 0)
                count = Lines.Sum(i => i.Count);
            return $"Timestamp: {Timestamp}, Points number: {count}";
        }
    }
}
