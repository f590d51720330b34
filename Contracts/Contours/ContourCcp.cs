/*
 * A contour holding a timestamp and lines of points. The constructor creates one empty line, so
 * loaders can add points to Lines[0] directly. ToString reports the timestamp and the total point
 * count over all lines, for example 5 for lines of 3 and 2 points.
 */
using Contracts.Enums;
using static Contracts.Tools.MathTools;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Contours
{
    public class ContourCcp : IContour2D
    {
        #region Properties
        public double Timestamp { get; set; }

        public List<List<Point2D<double>>> Lines { get; set; }
        #endregion

        #region .ctor
        public ContourCcp()
        {
            Lines = new List<List<Point2D<double>>>()
            {
                new List<Point2D<double>>()
            };
        }
        #endregion

        #region Service
        public override string ToString()
        {
            int pointsNumber = 0;
            if (Lines.Count > 0)
                pointsNumber = Lines.Sum(i => i.Count);
            return string.Format("Timestamp: {0}, Points number: {1}", Timestamp, pointsNumber);
        }
        #endregion
    }
}
