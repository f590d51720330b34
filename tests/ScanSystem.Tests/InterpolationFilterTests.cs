/*
 * Checks AkimaInterpolator and SmaExFilter on inputs small enough to work out by hand; the knots
 * go in unsorted and come out sorted by X at the given step.
 */
using Contracts.Filters;
using Contracts.Interpolation;
using Xunit;
using static Contracts.Tools.MathTools;

namespace ScanSystem.Tests;

public class InterpolationFilterTests
{
    [Fact]
    public void AkimaWithFewPointsFollowsTheParabolaThroughThem()
    {
        var points = new[] { new Point2D<double>(2, 4), new Point2D<double>(0, 0), new Point2D<double>(1, 1) };

        var result = new AkimaInterpolator().Interpolate(points, 0.5).ToList();

        Assert.Equal(new[] { 0, 0.5, 1, 1.5, 2 }, result.Select(p => p.X));
        Assert.Equal(new[] { 0, 0.25, 1, 2.25, 4 }, result.Select(p => Math.Round(p.Y, 9)));
    }

    [Fact]
    public void AkimaWithManyPointsPassesThroughTheKnotsAndKeepsLinesStraight()
    {
        var xs = new double[] { 5, 0, 3, 1, 4, 2 };
        var curve = xs.Select(x => new Point2D<double>(x, Math.Sin(x)));
        var line = xs.Select(x => new Point2D<double>(x, 2 * x + 1));

        var onCurve = new AkimaInterpolator().Interpolate(curve, 1).ToList();
        var onLine = new AkimaInterpolator().Interpolate(line, 0.25).ToList();

        // With step 1 over knots 0 to 5, every output X is a knot, so each Y must equal sin x
        // there within 1e-9.
        Assert.Equal(Enumerable.Range(0, 6).Select(x => Math.Sin(x)), onCurve.Select(p => p.Y), new ToleranceComparer());
        // 21 = (5 − 0) / 0.25 + 1 samples, both ends included.
        Assert.Equal(21, onLine.Count);
        Assert.All(onLine, p => Assert.Equal(2 * p.X + 1, p.Y, 9));
    }

    [Fact]
    public void SmaExFilterAveragesTheTrailingWindow()
    {
        var result = new SmaExFilter(3).Filtering(new List<double> { 1, 2, 3, 4, 5 });

        // Window 3 averages what is there at the start: 1, (1+2)/2 = 1.5, (1+2+3)/3 = 2, then
        // (2+3+4)/3 = 3 and (3+4+5)/3 = 4.
        Assert.Equal(new[] { 1, 1.5, 2, 3, 4 }, result);
    }

    [Fact]
    public void SmaExFilterWithTrimZerosKeepsOuterZerosAndDropsInnerOnes()
    {
        var result = new SmaExFilter(2, trimZeros: true).Filtering(new List<double> { 0, 2, 4, 0, 6, -1 });

        Assert.Equal(new double[] { 0, 2, 3, 5, -1 }, result);
        Assert.Throws<Exception>(() => new SmaExFilter(0).Filtering(new List<double> { 1 }));
    }

    private class ToleranceComparer : IEqualityComparer<double>
    {
        public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;
        /// <summary>
        /// A constant hash sends every pair on to Equals, since values within the tolerance could
        /// hash apart.
        /// </summary>
        public int GetHashCode(double value) => 0;
    }
}
