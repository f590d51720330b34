/*
 * Produces a sequence of 2D points from input points, with a step argument that defaults to 1.
 */
using static Contracts.Tools.MathTools;
using System.Collections.Generic;

namespace Contracts.Interpolation
{
    public interface IInterpolator
    {
        IEnumerable<Point2D<double>> Interpolate(IEnumerable<Point2D<double>> inputPoints, double step = 1);
    }
}
