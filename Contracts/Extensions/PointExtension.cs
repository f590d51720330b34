/*
 * Converts points between the point-cloud Point3D<double> type, Helix SharpDX Vector3Collection
 * and WPF Media3D Point3D, and applies a MatrixTransform3D to a list of points. Conversion to
 * Vector3Collection narrows coordinates to float. It drops null points and points with a NaN or
 * infinite coordinate, so its output can be shorter than its input. The other collection
 * conversions produce one output per input.
 */
using static Contracts.Tools.MathTools;
using HelixToolkit.Wpf.SharpDX;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3 = SharpDX.Vector3;

namespace Contracts.Extensions
{
    public static class PointExtension
    {
        public static Vector3Collection ToVector3Collection(this IEnumerable<Point3D<double>> positions)
        {
            var vectorPoints = new Vector3Collection();
            foreach (var point in positions)
            {
                if (point == null)
                    continue;

                // A skipped point leaves no gap, so output positions need not line up with input
                // positions.
                if (double.IsNaN(point.X) || double.IsInfinity(point.X) ||
                    double.IsNaN(point.Y) || double.IsInfinity(point.Y) ||
                    double.IsNaN(point.Z) || double.IsInfinity(point.Z))
                {
                    continue;
                }

                // Narrowing to float keeps about seven significant digits. Example: 1234567.89
                // becomes 1234567.875.
                vectorPoints.Add(new Vector3() { X = (float)point.X, Y = (float)point.Y, Z = (float)point.Z });
            }

            return vectorPoints;
        }

        public static List<Point3D<double>> ToPoint3DCollection(this Vector3Collection positions)
        {
            List<Point3D<double>> new3DPoints = new List<Point3D<double>>();
            foreach (var pos in positions)
            {
                // Vector3 holds no intensity, so Intensity is set to 0 and a round trip through
                // ToVector3Collection loses it.
                new3DPoints.Add(new Point3D<double>(pos.X, pos.Y, pos.Z, 0));
            }

            return new3DPoints;
        }

        public static Point3D ToMediaPoint3D(this Point3D<double> point)
        {
            // Media3D Point3D has no intensity field, so Intensity is dropped here and must be
            // restored by the caller, as Transform does.
            return new Point3D { X = point.X, Y = point.Y, Z = point.Z };
        }

        public static Point3D<double> ToPointCloudPoint3D(this Point3D point, byte intensity = 0)
        {
            return new Point3D<double>() { X = point.X, Y = point.Y, Z = point.Z, Intensity = intensity };
        }

        public static List<Point3D<double>> Transform(this IEnumerable<Point3D<double>> points, MatrixTransform3D matrix)
        {
            var newPoints3D = new List<Point3D<double>>();
            foreach (var point in points)
            {
                var mediaPoint = point.ToMediaPoint3D();
                // Transforming a Point3D rather than a Vector3D applies the matrix's translation
                // as well.
                var transformedPoint = matrix.Transform(mediaPoint);
                // Intensity is copied from the source point.
                newPoints3D.Add(transformedPoint.ToPointCloudPoint3D(point.Intensity));
            }

            return newPoints3D;
        }
    }
}
