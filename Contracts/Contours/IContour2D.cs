using Contracts.Enums;
using static Contracts.Tools.MathTools;

using System.Collections.Generic;

namespace Contracts.Contours
{
    /// <summary>
    /// A contour recorded at one time, its points grouped by lines.
    /// </summary>
    public interface IContour2D
    {
        /// <summary>
        /// Contour timestamp
        /// </summary>
        double Timestamp { get; set; }

        /// <summary>
        /// Contour points by lines
        /// </summary>
        List<List<Point2D<double>>> Lines { get; set; }
    }
}
