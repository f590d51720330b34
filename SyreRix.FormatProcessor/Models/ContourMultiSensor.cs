/*
 * One multi-sensor profile: a time value, in milliseconds after loading, and any number of point
 * lines, each of which is saved in full.
 */
using System.Collections.Generic;
using System.Linq;
using SyreRix.FormatProcessor.Extensions;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Models
{
    public class ContourMultiSensor : IContour2D
    {
        public double Timestamp { get; set; }

        /// <summary>
        /// Item - line
        /// </summary>
        public List<List<Point2D>> Lines { get; set; }

        public ContourMultiSensor()
        {
            // Starts with one empty line, but the multi-sensor loader replaces it with the lines
            // read from the file.
            Lines = new List<List<Point2D>> { new List<Point2D>() };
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
