/*
 * Interpolates a 3D point cloud slice by slice with an AkimaInterpolator. The points are sorted so
 * that the coordinate absent from the CoordinatePlane name becomes the slice axis. Each point is
 * then projected onto the plane, with the first letter giving the 2D X axis and the second the 2D
 * Y axis. A new slice begins when the slice-axis value changes or two consecutive plane points lie
 * farther apart than breakDistance. Each slice is interpolated with the given step and mapped back
 * to 3D at its slice-axis value.
 */
using Contracts.Enums;
using Contracts.Interpolation;
using static Contracts.Tools.MathTools;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Extensions
{
    /// <summary>
    /// Расширение для AkimaInterpolator.
    /// </summary>
    public static class AkimaInterpolatorExtension
    {
        /// <summary>
        /// Интерполяция списка точек в 3D пространстве с отображением в одной из плоскостей.
        /// </summary>
        /// <param name="akimaInterpolator"></param>
        /// <param name="inputPoints">Точки, по которым выполняется интерполяция.</param>
        /// <param name="breakDistance">Растояния между точек (задаёт кривизну в угле), при превсышении которого выполняется интерполяция.</param>
        /// <param name="interpolatedPlane">Плоскость интерполяции.</param>
        /// <param name="step">Шаг интерполяции.</param>
        /// <returns>3D точки, полученные в результате интерполяции.</returns>
        public static IEnumerable<Point3D<double>> Interpolate3D(this AkimaInterpolator akimaInterpolator, IEnumerable<Point3D<double>> inputPoints, uint breakDistance, CoordinatePlane interpolatedPlane = CoordinatePlane.XY, double step = 1)
        {
            // Collects the 3D output of every slice in order; empty input gives an empty list.
            List<Point3D<double>> resultPoints = new List<Point3D<double>>();

            // Сортировка полученных 3D точек
            var sortedPoints = GetSortedPoints(inputPoints, interpolatedPlane);

            // Интерполяция
            var prevZValue = double.MinValue; // Значение по координате, перпендикулярной плоскости среза
            var slicePoints = new List<Point2D<double>>(); // Точки по плоскости, отображаемой на текущий срез (Z)
            // Starts at (0,0), so the first distance check is measured from the origin. This
            // rarely matters, because the first point starts a slice anyway unless its slice
            // coordinate equals double.MinValue.
            var prevPoint = new Point2D<double>(); // Предыдущая точка
            double currentZ = 0; // Координата перпендикулярная плоскости срезов
            // The product is computed in uint before widening to double, so breakDistance must
            // stay at or below 65535 for the square to be exact. Example: breakDistance 5 gives
            // 25, so a gap of 5.1 (squared 26.01) splits the slice but a gap of exactly 5 does
            // not.
            double sqrBreakDistance = breakDistance * breakDistance; // Квадраат расстояния между точек, который вызывает интерполяцию
            foreach (var point in sortedPoints)
            {
                currentZ = GetPointZ(point, interpolatedPlane);
                var planePoint = new Point2D<double>(GetPointX(point, interpolatedPlane), GetPointY(point, interpolatedPlane));

                // Squared Euclidean distance in the plane. Example: previous point (0,0) and
                // current point (3,4) give 9 + 16 = 25.
                double pointDistanceSqr = (planePoint.X - prevPoint.X) * (planePoint.X - prevPoint.X) + (planePoint.Y - prevPoint.Y) * (planePoint.Y - prevPoint.Y);
                // Slice-axis values are compared exactly, so 1.0 and 1.0000001 fall in different
                // slices. A large jump within one slice splits it into separate runs, and each run
                // is interpolated on its own.
                if (currentZ != prevZValue || pointDistanceSqr > sqrBreakDistance)
                {
                    // Начало нового среза
                    if (slicePoints.Any())
                    {
                        // Интерполяция предыдущего среза
                        Interpolate(akimaInterpolator, slicePoints, resultPoints, prevZValue, interpolatedPlane, step);
                    }

                    // A fresh list is created rather than clearing the old one, so the list just
                    // handed to Interpolate is left untouched.
                    slicePoints = new List<Point2D<double>>();
                    // Recorded so that the slice's interpolated points are later placed at this
                    // coordinate.
                    prevZValue = currentZ;
                }

                slicePoints.Add(planePoint);
                // Only X and Y of this copy are used, for the next point's distance check.
                prevPoint = new Point2D<double>(planePoint.X, planePoint.Y, planePoint.Intensity);
            }

            // Интерполяция последнего среза
            if (slicePoints.Any())
            {
                // The loop only flushes a slice when the next one starts, so the final slice is
                // interpolated here.
                Interpolate(akimaInterpolator, slicePoints, resultPoints, prevZValue, interpolatedPlane, step);
            }

            return resultPoints;
        }

        /// <summary>
        /// Интерполяция среза.
        /// </summary>
        private static void Interpolate(AkimaInterpolator akimaInterpolator, List<Point2D<double>> source, List<Point3D<double>> target, double z, CoordinatePlane interpolatedPlane, double step)
        {
            // Each slice or run is interpolated alone, so no curve joins points from different
            // slices.
            var interpolatedPoints = akimaInterpolator.Interpolate(source, step);
            foreach (var point in interpolatedPoints)
            {
                // z is the slice-axis value shared by every point of this slice.
                var point3d = TransformPoint(point, z, interpolatedPlane);
                target.Add(point3d);
            }
        }

        /// <summary>
        /// Получение упорядоченного списка точек для работы с соответствующей плоскоскостью.
        /// </summary>
        private static IEnumerable<Point3D<double>> GetSortedPoints(IEnumerable<Point3D<double>> inputPoints, CoordinatePlane interpolatedPlane)
        {
            // Starts empty, so a CoordinatePlane value outside the six cases yields no points and
            // Interpolate3D returns an empty list.
            List<Point3D<double>> sortedPoints = new List<Point3D<double>>();
            // The sort keys are the slice axis, then 2D X, then 2D Y, matching GetPointZ,
            // GetPointX and GetPointY for each plane. Points of one slice are therefore contiguous
            // and ordered along the 2D X axis. Example for XZ: sort by Y, then X, then Z.
            switch (interpolatedPlane)
            {
                case CoordinatePlane.XY:
                    sortedPoints = inputPoints.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
                    break;
                case CoordinatePlane.YX:
                    sortedPoints = inputPoints.OrderBy(v => v.Z).ThenBy(v => v.Y).ThenBy(v => v.X).ToList();
                    break;
                case CoordinatePlane.XZ:
                    sortedPoints = inputPoints.OrderBy(v => v.Y).ThenBy(v => v.X).ThenBy(v => v.Z).ToList();
                    break;
                case CoordinatePlane.ZX:
                    sortedPoints = inputPoints.OrderBy(v => v.Y).ThenBy(v => v.Z).ThenBy(v => v.X).ToList();
                    break;
                case CoordinatePlane.YZ:
                    sortedPoints = inputPoints.OrderBy(v => v.X).ThenBy(v => v.Y).ThenBy(v => v.Z).ToList();
                    break;
                case CoordinatePlane.ZY:
                    sortedPoints = inputPoints.OrderBy(v => v.X).ThenBy(v => v.Z).ThenBy(v => v.Y).ToList();
                    break;
            }

            return sortedPoints;
        }

        /// <summary>
        /// Получение первой координаты из точки, соответствующей с плоскостью интерполирования.
        /// </summary>
        private static double GetPointX(Point3D<double> point, CoordinatePlane interpolatedPlane)
        {
            // Returns the 3D axis named by the plane's first letter; a plane value outside the six
            // cases gives 0.
            double x = 0;
            switch (interpolatedPlane)
            {
                case CoordinatePlane.XY:
                case CoordinatePlane.XZ:
                    x = point.X;
                    break;
                case CoordinatePlane.YZ:
                case CoordinatePlane.YX:
                    x = point.Y;
                    break;
                case CoordinatePlane.ZX:
                case CoordinatePlane.ZY:
                    x = point.Z;
                    break;
            }

            return x;
        }

        /// <summary>
        /// Получение второй координаты из точки, соответствующей с плоскостью интерполирования.
        /// </summary>
        private static double GetPointY(Point3D<double> point, CoordinatePlane interpolatedPlane)
        {
            // Returns the 3D axis named by the plane's second letter; a plane value outside the
            // six cases gives 0.
            double y = 0;
            switch (interpolatedPlane)
            {
                case CoordinatePlane.YX:
                case CoordinatePlane.ZX:
                    y = point.X;
                    break;
                case CoordinatePlane.XY:
                case CoordinatePlane.ZY:
                    y = point.Y;
                    break;
                case CoordinatePlane.XZ:
                case CoordinatePlane.YZ:
                    y = point.Z;
                    break;
            }

            return y;
        }

        /// <summary>
        /// Получение третей координаты из точки, соответствующей с плоскостью интерполирования.
        /// </summary>
        private static double GetPointZ(Point3D<double> point, CoordinatePlane interpolatedPlane)
        {
            // Returns the axis not named in the plane, which acts as the slice axis; a plane value
            // outside the six cases gives 0.
            double z = 0;
            switch (interpolatedPlane)
            {
                case CoordinatePlane.YZ:
                case CoordinatePlane.ZY:
                    z = point.X;
                    break;
                case CoordinatePlane.XZ:
                case CoordinatePlane.ZX:
                    z = point.Y;
                    break;
                case CoordinatePlane.XY:
                case CoordinatePlane.YX:
                    z = point.Z;
                    break;
            }

            return z;
        }

        /// <summary>
        /// Перемещение 2D точки в 3D соответствии с плоскостью интерполирования.
        /// </summary>
        private static Point3D<double> TransformPoint(Point2D<double> point, double z, CoordinatePlane interpolatedPlane)
        {
            // Inverts the projection: 2D X goes back to the first-letter axis, 2D Y to the
            // second-letter axis, and z to the remaining axis. Example for ZX: 2D (1,2) at z 5
            // gives X 2, Y 5, Z 1. Intensity is not set here.
            Point3D<double> resultPoint = new Point3D<double>();
            switch (interpolatedPlane)
            {
                case CoordinatePlane.XY:
                    resultPoint.X = point.X;
                    resultPoint.Y = point.Y;
                    resultPoint.Z = z;
                    break;
                case CoordinatePlane.XZ:
                    resultPoint.X = point.X;
                    resultPoint.Y = z;
                    resultPoint.Z = point.Y;
                    break;
                case CoordinatePlane.YZ:
                    resultPoint.X = z;
                    resultPoint.Y = point.X;
                    resultPoint.Z = point.Y;
                    break;
                case CoordinatePlane.YX:
                    resultPoint.X = point.Y;
                    resultPoint.Y = point.X;
                    resultPoint.Z = z;
                    break;
                case CoordinatePlane.ZX:
                    resultPoint.X = point.Y;
                    resultPoint.Y = z;
                    resultPoint.Z = point.X;
                    break;
                case CoordinatePlane.ZY:
                    resultPoint.X = z;
                    resultPoint.Y = point.Y;
                    resultPoint.Z = point.X;
                    break;
            }

            return resultPoint;
        }
    }
}
