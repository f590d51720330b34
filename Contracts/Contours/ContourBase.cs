/*
 * Holds a timestamped 2D contour as a list of point lines, and prints its timestamp together with
 * the total point count across all lines.
 */
using static Contracts.Tools.MathTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Contours
{
    public class ContourBase : IContour2D
    {
        public double Timestamp { get; set; }
        public List<List<Point2D<double>>> Lines { get; set; }

        /// <summary>
        /// A new contour starts with one empty line, so Lines.Count is 1 and the point count is 0.
        /// </summary>
        public ContourBase()
        {
            Lines = new List<List<Point2D<double>>>()
            {
                new List<Point2D<double>>()
            };
        }

        public override string ToString()
        {
            var points = 0;
            if (Lines.Count > 0)
            {
                points = Lines.Sum(i => i.Count);
            }

            return string.Format("Timestamp: {0}, Points number: {1}", Timestamp, points);
        }
    }
}
