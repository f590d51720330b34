// Stand-in for the ALGLIB library, which no package registry here serves: only the members that
// Contracts calls (AkimaInterpolator, SmaExFilter). The spline work is handed to MathNet.Numerics.
using MathNet.Numerics.Interpolation;

public class alglib
{
    public class spline1dinterpolant
    {
        internal IInterpolation Spline;
    }

    /// <summary>
    /// Akima spline through the points, sorted by x; with 2 to 4 points, where Akima is not defined,
    /// a parabolically terminated cubic spline.
    /// </summary>
    public static void spline1dbuildakima(double[] x, double[] y, out spline1dinterpolant c)
    {
        var xs = (double[])x.Clone();
        var ys = (double[])y.Clone();
        Array.Sort(xs, ys);
        c = new spline1dinterpolant
        {
            Spline = xs.Length >= 5
                ? CubicSpline.InterpolateAkimaSorted(xs, ys)
                : CubicSpline.InterpolateBoundariesSorted(xs, ys,
                    SplineBoundaryCondition.ParabolicallyTerminated, 0,
                    SplineBoundaryCondition.ParabolicallyTerminated, 0)
        };
    }

    public static double spline1dcalc(spline1dinterpolant c, double x)
    {
        return c.Spline.Interpolate(x);
    }

    /// <summary>
    /// Trailing simple moving average in place: x[i] = mean of x[max(0, i-k+1) .. i] for i &lt; n.
    /// </summary>
    public static void filtersma(ref double[] x, int n, int k)
    {
        var source = (double[])x.Clone();
        double sum = 0;
        for (var i = 0; i < n; i++)
        {
            sum += source[i];
            if (i >= k)
            {
                sum -= source[i - k];
            }
            x[i] = sum / Math.Min(i + 1, k);
        }
    }
}
