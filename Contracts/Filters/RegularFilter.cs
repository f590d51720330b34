using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Enums;
using static Contracts.Tools.MathTools;

namespace Contracts.Filters
{
    /// <summary>
    /// Builds a regular grid from scattered points. Each point's coordinates are snapped to
    /// multiples of the frame size, and all values that land in one cell are reduced to a single
    /// value by the injected series filter.
    /// </summary>
    public class RegularFilter
    {
        private Point3D<uint> _frameSize;

        private ISeriesToValueFilter _filter;

        /// <summary>
        /// Each axis has its own frame size. Zero is accepted here and only rejected when Filtering
        /// runs.
        /// </summary>
        public RegularFilter(uint frameSizeX, uint frameSizeY, uint frameSizeZ, ISeriesToValueFilter filter)
        {
            _frameSize = new Point3D<uint>(frameSizeX, frameSizeY, frameSizeZ);
            _filter = filter;
        }

        /// <summary>
        /// Uses the same frame size on all three axes.
        /// </summary>
        public RegularFilter(uint frameSize, ISeriesToValueFilter filter)
        {
            _frameSize = new Point3D<uint>(frameSize, frameSize, frameSize);
            _filter = filter;
        }

        /// <summary>
        /// This method filters a 3D grid based on the specified filter criteria.
        /// </summary>
        /// <param name="inputPoints">
        /// A collection of 3D points that need to be filtered.
        /// </param>
        /// <param name="filteredPlane">
        /// Specifies the coordinate plane for filtering. Options include XY, XZ, YZ, YX, ZX, and ZY.
        /// The regular grid constructed in the selected plane, with heights determined by applying the filter to the input points' z-coordinates within each grid cell.
        /// </param>
        /// <returns>
        /// Returns a collection of 3D points that successfully pass the filter conditions.
        /// Each resulting 3D point is a grid node of the selected plane whose height is the filter value of the snapped heights of the input points in that cell.
        /// </returns>
        /// <exception cref="Exception">
        /// Throws an exception if the frame size is not positive or if the filter is not defined.
        /// </exception>
        public IEnumerable<Point3D<double>> Filtering(IEnumerable<Point3D<double>> inputPoints, CoordinatePlane filteredPlane = CoordinatePlane.XY)
        {
            // All three sizes are checked even though a plane uses them only through remapping. A
            // zero in any of them would make GetFilteredValue divide by zero.
            if (_frameSize.X == 0 || _frameSize.Y == 0 || _frameSize.Z == 0)
            {
                throw new Exception("Frame size should be positive.");
            }

            if (_filter == null)
            {
                throw new Exception("Filter isn't defined.");
            }

            var res = new List<Point3D<double>>();
            var dictionary = new Dictionary<Point2D<double>, List<double>>();

            // Points are sorted first so that each cell's list is filled in a fixed order whatever
            // the input order is. This matters for filters that depend on the order of their
            // values.
            foreach (var p in GetSortedPoints(inputPoints, filteredPlane))
            {
                // GetPointX, GetPointY and GetPointZ remap both the point and the frame size, so
                // each axis is snapped with the frame size of the axis it comes from.
                var x = GetFilteredValue(GetPointX(p, filteredPlane), GetPointX(_frameSize, filteredPlane));
                var y = GetFilteredValue(GetPointY(p, filteredPlane), GetPointY(_frameSize, filteredPlane));
                var plane2d = new Point2D<double>(x, y);
                // The height is snapped as well, so the filter only ever sees multiples of its
                // frame size.
                var z = GetFilteredValue(GetPointZ(p, filteredPlane), GetPointZ(_frameSize, filteredPlane));

                if (dictionary.TryGetValue(plane2d, out var values))
                {
                    values.Add(z);
                }
                else
                {
                    dictionary.Add(plane2d, new List<double> { z });
                }
            }

            foreach (var pair in dictionary)
            {
                var point2d = pair.Key;
                var filteredValue = _filter.GetFilterValue(pair.Value);

                // A null result from the filter drops the cell from the output, so the result can
                // have fewer nodes than there are occupied cells.
                if (filteredValue != null)
                {
                    res.Add(TransformPoint(point2d, filteredValue.Value, filteredPlane));
                }
            }

            return res;
        }

        /// <summary>
        /// This method filters a regular grid based on the specified filter criteria.
        /// </summary>
        /// <param name="inputPoints">
        /// A collection of 2D points that need to be filtered.
        /// </param>
        /// <returns>
        /// Returns a collection of 2D points that successfully pass the filter conditions.
        /// Each resulting 2D point is a grid column whose second coordinate is the filter value of the snapped second coordinates of the input points in that column.
        /// </returns>
        /// <exception cref="Exception">
        /// Throws an exception if the frame size is not positive or if the filter is not defined.
        /// </exception>
        public IEnumerable<Point2D<double>> Filtering(IEnumerable<Point2D<double>> inputPoints)
        {
            if (_frameSize.X == 0 || _frameSize.Y == 0)
            {
                throw new Exception("Frame size should be positive.");
            }

            if (_filter == null)
            {
                throw new Exception("Filter isn't defined.");
            }

            var res = new List<Point2D<double>>();
            // Cells are keyed by snapped X alone. Every point in one column adds its snapped Y to
            // a single list.
            var dictionary = new Dictionary<int, List<double>>();

            foreach (var p in inputPoints)
            {
                var x = GetFilteredValue(p.X, _frameSize.X);
                var y = GetFilteredValue(p.Y, _frameSize.Y);

                if (dictionary.TryGetValue(x, out var values))
                {
                    values.Add(y);
                }
                else
                {
                    dictionary.Add(x, new List<double> { y });
                }
            }

            foreach (var pair in dictionary)
            {
                var filteredValue = _filter.GetFilterValue(pair.Value);

                if (filteredValue != null)
                {
                    // The key is a snapped X, so output X values are always multiples of the X
                    // frame size.
                    res.Add(new Point2D<double>(pair.Key, filteredValue.Value));
                }
            }

            return res.Distinct();
        }

        /// <summary>
        /// Snaps a value to the multiple of frameSize nearest to it, searching the closed window
        /// value ± frameSize/2. Such a window always holds at least one multiple, so the
        /// int.MinValue start value is always replaced. On a tie the lower multiple wins: value 7.4
        /// with frame 5 scans 5..9 and returns 5, and value 1.5 with frame 3 scans 0..3 and returns
        /// 0.
        /// </summary>
        private int GetFilteredValue(double value, uint frameSize)
        {
            var res = int.MinValue;
            var delta = frameSize/2d;
            var lowerBound = (int) Math.Ceiling(value - delta);
            var topBound = (int) Math.Floor(value + delta);

            // The loop runs upward from the lower bound, so the first hit is the smallest multiple
            // in the window.
            for (var i = lowerBound; i <= topBound; ++i)
            {
                // Negative i stays exact here because int % uint is computed as long, so -5 % 5
                // gives 0.
                if (i % frameSize == 0)
                {
                    res = i;
                    break;
                }
            }
            
            return res;
        }

        /// <summary>
        /// The first sort key is the plane's second axis, then its first axis, then its height.
        /// Unlisted plane values give an empty list.
        /// </summary>
        private IEnumerable<Point3D<double>> GetSortedPoints(IEnumerable<Point3D<double>> inputPoints, CoordinatePlane filteredPlane)
        {
            var res = new List<Point3D<double>>();

            switch (filteredPlane)
            {
                case CoordinatePlane.XY:
                    res = inputPoints.OrderBy(v => v.Y).ThenBy(v => v.X).ThenBy(v => v.Z).ToList();
                    break;
                case CoordinatePlane.XZ:
                    res = inputPoints.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();
                    break;
                case CoordinatePlane.YZ:
                    res = inputPoints.OrderBy(v => v.Z).ThenBy(v => v.Y).ThenBy(v => v.X).ToList();
                    break;
                case CoordinatePlane.YX:
                    res = inputPoints.OrderBy(v => v.X).ThenBy(v => v.Y).ThenBy(v => v.Z).ToList();
                    break;
                case CoordinatePlane.ZX:
                    res = inputPoints.OrderBy(v => v.X).ThenBy(v => v.Z).ThenBy(v => v.Y).ToList();
                    break;
                case CoordinatePlane.ZY:
                    res = inputPoints.OrderBy(v => v.Y).ThenBy(v => v.Z).ThenBy(v => v.X).ToList();
                    break;
            }

            return res;
        }

        /// <summary>
        /// Maps the plane's first axis to a source coordinate. For XY and XZ that is X, for YZ and
        /// YX it is Y, and for ZX and ZY it is Z. An unlisted plane gives default(T).
        /// </summary>
        private T GetPointX<T>(Point3D<T> point, CoordinatePlane filteredPlane) where T : struct
        {
            var res = default(T);

            switch (filteredPlane)
            {
                case CoordinatePlane.XY:
                case CoordinatePlane.XZ:
                    res = point.X;
                    break;
                case CoordinatePlane.YZ:
                case CoordinatePlane.YX:
                    res = point.Y;
                    break;
                case CoordinatePlane.ZX:
                case CoordinatePlane.ZY:
                    res = point.Z;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Maps the plane's second axis: X for YX and ZX, Y for XY and ZY, Z for XZ and YZ.
        /// </summary>
        private T GetPointY<T>(Point3D<T> point, CoordinatePlane filteredPlane) where T : struct
        {
            var res = default(T);

            switch (filteredPlane)
            {
                case CoordinatePlane.YX:
                case CoordinatePlane.ZX:
                    res = point.X;
                    break;
                case CoordinatePlane.XY:
                case CoordinatePlane.ZY:
                    res = point.Y;
                    break;
                case CoordinatePlane.XZ:
                case CoordinatePlane.YZ:
                    res = point.Z;
                    break;
            }

            return res;
        }

        /// <summary>
        /// The height axis is the coordinate left unused by the plane's first and second axes.
        /// </summary>
        private T GetPointZ<T>(Point3D<T> point, CoordinatePlane filteredPlane) where T : struct
        {
            var res = default(T);

            switch (filteredPlane)
            {
                case CoordinatePlane.YZ:
                case CoordinatePlane.ZY:
                    res = point.X;
                    break;
                case CoordinatePlane.XZ:
                case CoordinatePlane.ZX:
                    res = point.Y;
                    break;
                case CoordinatePlane.XY:
                case CoordinatePlane.YX:
                    res = point.Z;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Writes the grid node and its height back into the coordinates they were read from. This
        /// must stay consistent with the GetPoint methods.
        /// </summary>
        private Point3D<double> TransformPoint(Point2D<double> point, double z, CoordinatePlane filteredPlane)
        {
            var res = new Point3D<double>();

            switch (filteredPlane)
            {
                case CoordinatePlane.XY:
                    res.X = point.X;
                    res.Y = point.Y;
                    res.Z = z;
                    break;
                case CoordinatePlane.XZ:
                    res.X = point.X;
                    res.Y = z;
                    res.Z = point.Y;
                    break;
                case CoordinatePlane.YZ:
                    res.X = z;
                    res.Y = point.X;
                    res.Z = point.Y;
                    break;
                case CoordinatePlane.YX:
                    res.X = point.Y;
                    res.Y = point.X;
                    res.Z = z;
                    break;
                case CoordinatePlane.ZX:
                    res.X = point.Y;
                    res.Y = z;
                    res.Z = point.X;
                    break;
                case CoordinatePlane.ZY:
                    res.X = z;
                    res.Y = point.Y;
                    res.Z = point.X;
                    break;
            }

            return res;
        }
    }
}
