/*
 * Resamples 2D points along X with an Akima spline from alglib, evaluating it from the smallest to
 * the largest X at a fixed step; with zero or one point the input is copied back unchanged.
 */
using static Contracts.Tools.MathTools;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Contracts.Interpolation
{
    public class AkimaInterpolator : IInterpolator
    {
        public IEnumerable<Point2D<double>> Interpolate(IEnumerable<Point2D<double>> inputPoints, double step = 1)
        {
            int size = inputPoints.Count();
            var interpolation = new List<Point2D<double>>();

            if (size > 1)
            {
                double[] x = inputPoints.Select(p => p.X).ToArray();
                double[] y = inputPoints.Select(p => p.Y).ToArray();
                double xMin = x.Min();
                double xMax = x.Max();

                alglib.spline1dinterpolant spline = null;
                // The spline is built from the parallel x and y arrays in input order.
                alglib.spline1dbuildakima(x, y, out spline);

                // The last sample falls on xMax only if the range is a multiple of step: 0 to 10
                // with step 3 gives 0, 3, 6 and 9.
                for (double t = xMin; t <= xMax; t += step)
                {
                    interpolation.Add(new Point2D<double>(t, alglib.spline1dcalc(spline, t)));
                }
            }
            else
            {
                interpolation = new List<Point2D<double>>(inputPoints);
            }

            return interpolation;
        }
    }
}
