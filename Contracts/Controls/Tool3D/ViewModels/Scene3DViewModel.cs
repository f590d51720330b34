/*
 * Holds the point-cloud elements of a 3D scene together with a list of per-element transforms that
 * runs parallel to Elements: index i of _transforms belongs to Elements[i]. Add and Update append
 * or replace point geometry, and Update reuses the stored transform and clips the points to the
 * ROI filter. In layer mode, OnMouseDown picks an element and chooses translation or rotation,
 * OnMouseMove applies each pointer delta to that element's transform and records it in
 * _transforms, and OnMouseUp ends the drag. Load and Save read and write the transforms and ROI
 * settings as XML. SetCamera either replays a queued camera state or aims the camera at the median
 * center of the in-ROI points.
 */
using Contracts.Controls.Shared.ViewModels;
using Contracts.Controls.Tool3D.Models;
using Contracts.Extensions;
using Contracts.Models;
using static Contracts.Tools.MathTools;
using HelixToolkit.Wpf.SharpDX;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using GeometryModel3D = HelixToolkit.Wpf.SharpDX.GeometryModel3D;

namespace Contracts.Controls.Tool3D.ViewModels
{
    public class Scene3DViewModel : BaseScene3DViewModel
    {
        #region Events

        public delegate void OnElementSelectionHandler(int index);

        /// <summary>
        /// Invoked on a non-rotation mouse press with the index of the picked element, or -1 when
        /// the press hit no element.
        /// </summary>
        public OnElementSelectionHandler OnElementSelectionEvent;

        #endregion

        #region Enums

        public enum TransformType
        {
            None,
            Translation,
            Rotation
        }

        public enum ViewPlane
        {
            XY,
            ZY
        }

        #endregion

        #region Constants

        /// <summary>
        /// GetXWidth ignores points whose X lies 500 or more from the median center X, so far
        /// outliers do not widen the camera view.
        /// </summary>
        private const int MaxXYDeviation = 500;

        #endregion

        #region Fields

        private ObservableCollection<Element3D> _elements;
        private bool _isLayerMode;
        private bool _enableCoordinateGrid;
        private RoiFilterModel _roiFilter;
        private ViewPlane _initial3DPlane = ViewPlane.ZY;
        private ViewPlane _initial2DPlane = ViewPlane.XY;
        private bool _isMovableElements = true;
        private int _coordinateGridMinY;
        private int _coordinateGridMinX = -250;
        private int _coordinateGridMaxX = 250;
        private int _coordinateGridMaxY = 500;
        private int _coordinateGridStep = 25;

        /// <summary>
        /// Stored camera states in first-in, first-out order; SetCamera restores one only while
        /// more than one is queued.
        /// </summary>
        private Queue<CameraStateModel> _cameraStates = new Queue<CameraStateModel>();

        /// <summary>
        /// -1 means no element is captured; OnMouseMove checks this index against Elements.Count
        /// before using it.
        /// </summary>
        private int _capturedElementIndex = -1;
        private TransformType _transformType;
        /// <summary>
        /// Last pointer position, with only X and Y set; after every move it is reset, so each move
        /// applies only the delta since the previous event.
        /// </summary>
        private Vector3D _initialDragVector;
        /// <summary>
        /// Transforms indexed like Elements; Update reuses them, OnMouseMove writes them and Save
        /// serializes them, so every path that changes Elements must keep this list the same
        /// length.
        /// </summary>
        private List<Transform3D> _transforms = new List<Transform3D>();

        #endregion

        #region Properties

        public ObservableCollection<Element3D> Elements
        {
            get { return _elements; }
            set
            {
                _elements = value;
                OnPropertyChanged(nameof(Elements));
            }
        }

        public bool IsLayerMode
        {
            get { return _isLayerMode; }
            set
            {
                _isLayerMode = value;
                OnPropertyChanged(nameof(IsLayerMode));
            }
        }

        public bool EnableCoordinateGrid
        {
            get { return _enableCoordinateGrid; }
            set
            {
                _enableCoordinateGrid = value;
                OnPropertyChanged(nameof(EnableCoordinateGrid));
            }
        }

        public RoiFilterModel RoiFilter
        {
            get { return _roiFilter; }
            set
            {
                _roiFilter = value;
                OnPropertyChanged(nameof(RoiFilter));
            }
        }

        public ViewPlane Initial3DPlane
        {
            get { return _initial3DPlane; }
            set
            {
                _initial3DPlane = value;
                OnPropertyChanged(nameof(Initial3DPlane));
            }
        }

        public ViewPlane Initial2DPlane
        {
            get { return _initial2DPlane; }
            set
            {
                _initial2DPlane = value;
                OnPropertyChanged(nameof(Initial2DPlane));
            }
        }

        public bool IsMovableElements
        {
            get { return _isMovableElements; }
            set
            {
                _isMovableElements = value;
                OnPropertyChanged(nameof(IsMovableElements));
            }
        }

        public int CoordinateGridMinX
        {
            get { return _coordinateGridMinX; }
            set
            {
                _coordinateGridMinX = value;
                OnPropertyChanged(nameof(CoordinateGridMinX));
            }
        }

        public int CoordinateGridMaxX
        {
            get { return _coordinateGridMaxX; }
            set
            {
                _coordinateGridMaxX = value;
                OnPropertyChanged(nameof(CoordinateGridMaxX));
            }
        }

        public int CoordinateGridMinY
        {
            get { return _coordinateGridMinY; }
            set
            {
                _coordinateGridMinY = value;
                OnPropertyChanged(nameof(CoordinateGridMinY));
            }
        }

        public int CoordinateGridMaxY
        {
            get { return _coordinateGridMaxY; }
            set
            {
                _coordinateGridMaxY = value;
                OnPropertyChanged(nameof(CoordinateGridMaxY));
            }
        }

        public int CoordinateGridStep
        {
            get { return _coordinateGridStep; }
            set
            {
                _coordinateGridStep = value;
                OnPropertyChanged(nameof(CoordinateGridStep));
            }
        }

        #endregion

        #region Constructor

        public Scene3DViewModel()
        {
            Elements = new ObservableCollection<Element3D>();
            _transforms.Clear();
            RoiFilter = new RoiFilterModel();
        }

        #endregion

        #region Method

        #region Operation

        /// <summary>
        /// Both lists are cleared together so their indices stay aligned.
        /// </summary>
        public void Clear()
        {
            Elements.Clear();
            _transforms.Clear();
        }

        /// <summary>
        /// The new element's transform is appended at the same index as the element, keeping
        /// _transforms parallel to Elements.
        /// </summary>
        public void Add(IEnumerable<Point3D<double>> positions, System.Windows.Media.Color color, int pointSize = 1)
        {
            var geometry = new PointGeometryModel3D
            {
                Geometry = new PointGeometry3D
                {
                    Positions = new Vector3Collection(positions.ToVector3Collection())
                },
                Color = color,
                Size = new Size(pointSize, pointSize)
            };
            _transforms.Add(geometry.Transform);
            Elements.Add(geometry);
        }

        /// <summary>
        /// An index past the end is ignored, an index equal to Count appends, and any other index
        /// replaces the element while keeping its stored transform. Example: with 3 elements, index
        /// 3 calls Add and index 5 does nothing.
        /// </summary>
        public void Update(int index, IEnumerable<Point3D<double>> positions, System.Windows.Media.Color color,
            int pointSize = 1)
        {
            if (index > Elements.Count)
            {
                return;
            }

            if (index == Elements.Count)
            {
                Add(positions, color, pointSize);
                return;
            }

            // Assigning by index raises a Replace change on the collection instead of mutating the
            // old model in place.
            Elements[index] = new PointGeometryModel3D
            {
                Geometry = new PointGeometry3D
                {
                    Positions = new Vector3Collection(positions.ToVector3Collection())
                },
                Color = color,
                Size = new Size(pointSize, pointSize),
                Transform = _transforms[index]
            };

            // The filter runs after the transform is set, because it maps the ROI corners through
            // that transform's inverse.
            FilterElement(Elements[index]);
        }

        /// <summary>
        /// Returns the positions stored in the geometry, before the element's transform is applied,
        /// or an empty list when the index is not below Count.
        /// </summary>
        public List<Point3D<double>> GetPositions(int index)
        {
            var points = new List<Point3D<double>>();
            if (Elements != null && Elements.Any() && Elements.Count > index)
            {
                points = ((PointGeometryModel3D) Elements[index]).Geometry.Positions.ToPoint3DCollection();
            }

            return points;
        }

        #endregion

        #region Camera

        /// <summary>
        /// Storing happens before the choice, so a restore needs at least two stored states.
        /// Example: the first call with storeCameraState queues one state and falls through to a
        /// plane view. A second such call queues a second state and restores the oldest, leaving
        /// one queued.
        /// </summary>
        public void SetCamera(bool storeCameraState = false, int animationTime = 0)
        {
            if (storeCameraState)
            {
                StoreCamera();
            }

            if (_cameraStates.Count > 1)
            {
                RestoreCamera(animationTime);
            }
            else if (IsLayerMode)
            {
                // In layer mode the camera moves only when the 2D plane is XY; with ZY it stays
                // where it is.
                if (_initial2DPlane == ViewPlane.XY)
                {
                    SetCameraViewXY(animationTime);
                }
            }
            else
            {
                switch (_initial3DPlane)
                {
                    case ViewPlane.XY:
                        SetCameraViewXY(animationTime);
                        break;
                    case ViewPlane.ZY:
                        SetCameraViewZY(animationTime);
                        break;
                    default:
                        break;
                }
            }

            // View rotation is enabled only outside layer mode.
            base.IsRotationEnabled = !IsLayerMode;
        }

        #endregion

        #region Mouse Operation

        /// <summary>
        /// Acts only in layer mode with movable elements. A rotation press switches to rotation
        /// only if an element was captured by an earlier press. Any other press raises the
        /// selection event, captures the hit element, disables panning and starts translation, or
        /// clears the capture on a miss.
        /// </summary>
        public void OnMouseDown(GeometryModel3D model, Point position, bool isRotation)
        {
            if (!_isLayerMode || !IsMovableElements)
            {
                return;
            }

            int modelIndex = -1;
            if (model != null)
            {
                modelIndex = Elements.IndexOf(model);
            }

            if (isRotation)
            {
                if (_capturedElementIndex >= 0)
                {
                    _transformType = TransformType.Rotation;
                }
            }
            else
            {
                OnElementSelectionEvent?.Invoke(modelIndex);
                _transformType = TransformType.None;
                if (modelIndex >= 0)
                {
                    _capturedElementIndex = modelIndex;
                    IsPanEnabled = false;
                    _transformType = TransformType.Translation;
                }
                else
                {
                    _capturedElementIndex = -1;
                }
            }

            // Both kinds of press record the pointer position as the start of the drag.
            _initialDragVector = new Vector3D()
            {
                X = position.X,
                Y = position.Y
            };
        }

        /// <summary>
        /// Applies the pointer movement since the last event to the captured element's transform,
        /// as a rotation about its median center or as a translation.
        /// </summary>
        public void OnMouseMove(Point position)
        {
            if (!_isLayerMode || _transformType == TransformType.None ||
                (_capturedElementIndex < 0 || _capturedElementIndex >= Elements.Count) || !IsMovableElements)
            {
                return;
            }

            var element = Elements[_capturedElementIndex];
            var matrix = element.Transform.Value;
            if (_transformType == TransformType.Rotation)
            {
                // The pivot is the median of this element's transformed points that lie inside the
                // ROI rectangle.
                var currentCenter = GetMedianCenter(_capturedElementIndex);

                var initial = new Vector3D()
                {
                    X = _initialDragVector.X - currentCenter.X,
                    Y = _initialDragVector.Y - currentCenter.Y
                };
                var current = new Vector3D()
                {
                    X = position.X - currentCenter.X,
                    Y = position.Y - currentCenter.Y
                };
                // Rotates about Z by half the angle (in degrees) that the pointer swept around the
                // center since the previous position. The half angle damps the rotation speed.
                var quaternion = new Quaternion(new Vector3D(0, 0, 1),
                    -0.5 * Math.Atan2(initial.X * current.Y - initial.Y * current.X,
                        initial.X * current.X + initial.Y * current.Y) * 180 / Math.PI);
                // Example: initial (10, 0) and current (0, 10) relative to the center give
                // atan2(100, 0) = 90°, so the element turns by -45° about Z.
                matrix.RotateAt(quaternion, currentCenter);
            }
            else
            {
                // Screen Y grows downward while the scene's Y points up, so the Y delta is
                // reversed. Example: a move from (100, 100) to (110, 90) translates by (10, 10).
                var vector = new Vector3D
                {
                    X = position.X - _initialDragVector.X,
                    Y = _initialDragVector.Y - position.Y
                };
                matrix.Translate(vector);
            }

            // A new MatrixTransform3D replaces the old one, and the same transform is stored in
            // _transforms so that Update and Save see the moved position.
            element.Transform = new MatrixTransform3D(matrix);
            _transforms[_capturedElementIndex] = element.Transform;

            _initialDragVector = new Vector3D()
            {
                X = position.X,
                Y = position.Y
            };
        }

        /// <summary>
        /// Ends the drag and re-enables panning but keeps the captured index, so a later rotation
        /// press still rotates the same element.
        /// </summary>
        public void OnMouseUp()
        {
            if (!_isLayerMode || !IsMovableElements)
            {
                return;
            }

            _transformType = TransformType.None;
            IsPanEnabled = true;
        }

        public void OnKeyDown(Key key)
        {
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Builds one transform per scanner path. A file that exists is loaded and applied to the
        /// element at the same index. A missing file keeps the element's current transform, or
        /// identity when there is no element. Elements beyond the given paths keep their current
        /// transform. When several paths are given, the ROI settings come from the last model read.
        /// </summary>
        public void Load(string[] scannerPaths, string roiFilterPath)
        {
            if (scannerPaths != null && scannerPaths.Any())
            {
                // The list is rebuilt from scratch, one entry per path, and then padded to
                // Elements.Count by the loop below.
                _transforms = new List<Transform3D>();
                var index = 0;
                foreach (var scannerPath in scannerPaths)
                {
                    var model = new TransformationModel(scannerPath, roiFilterPath);
                    RoiFilter = model.RoiFilter;
                    if (File.Exists(scannerPath) == true)
                    {
                        _transforms.Add(model.Matrix);
                        if (index < Elements.Count)
                        {
                            model.Transform(Elements[index], !IsLayerMode);
                        }
                    }
                    else
                    {
                        if (index < Elements.Count)
                        {
                            _transforms.Add(Elements[index].Transform);
                        }
                        else
                        {
                            _transforms.Add(System.Windows.Media.Media3D.Transform3D.Identity);
                        }
                    }

                    index++;
                }

                // Elements beyond the given paths keep their transforms so that _transforms stays
                // as long as Elements.
                for (; index < Elements.Count; index++)
                {
                    _transforms.Add(Elements[index].Transform);
                }
            }
            else if (!string.IsNullOrEmpty(roiFilterPath))
            {
                // With no scanner paths, only the ROI settings are read.
                var model = new TransformationModel(null, roiFilterPath);
                RoiFilter = model.RoiFilter;
            }
        }

        /// <summary>
        /// Writes the first min(transform count, path count) transforms, each to the path at the
        /// same index, as an XML StoredMatrixModel. FileMode.Create overwrites any existing file.
        /// Example: 3 transforms and 2 paths write 2 files. The ROI settings are written whenever
        /// roiFilterPath is non-empty.
        /// </summary>
        public void Save(string[] scannerPaths, string roiFilterPath)
        {
            if (_transforms != null && _transforms.Any() && scannerPaths != null && scannerPaths.Any())
            {
                var count = Math.Min(_transforms.Count, scannerPaths.Length);
                for (var index = 0; index < count; index++)
                {
                    // Matrix3D exposes its fourth-row translation as OffsetX, OffsetY and OffsetZ,
                    // so those values fill M41 to M43.
                    var matrix = new StoredMatrixModel
                    {
                        M11 = _transforms[index].Value.M11,
                        M12 = _transforms[index].Value.M12,
                        M13 = _transforms[index].Value.M13,
                        M14 = _transforms[index].Value.M14,
                        M21 = _transforms[index].Value.M21,
                        M22 = _transforms[index].Value.M22,
                        M23 = _transforms[index].Value.M23,
                        M24 = _transforms[index].Value.M24,
                        M31 = _transforms[index].Value.M31,
                        M32 = _transforms[index].Value.M32,
                        M33 = _transforms[index].Value.M33,
                        M34 = _transforms[index].Value.M34,
                        M41 = _transforms[index].Value.OffsetX,
                        M42 = _transforms[index].Value.OffsetY,
                        M43 = _transforms[index].Value.OffsetZ,
                        M44 = _transforms[index].Value.M44
                    };

                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(StoredMatrixModel));
                    using (var writer = new FileStream(scannerPaths[index], FileMode.Create))
                    {
                        serializer.Serialize(writer, matrix);
                    }
                }
            }

            if (!string.IsNullOrEmpty(roiFilterPath))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(RoiFilterModel));
                using (var writer = new FileStream(roiFilterPath, FileMode.Create))
                {
                    serializer.Serialize(writer, RoiFilter);
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Queues the camera's position, look direction, up direction and width, with the width
        /// kept in the FoV field; it does nothing when there is no camera.
        /// </summary>
        private void StoreCamera()
        {
            if (Camera == null)
            {
                return;
            }

            var camera = new CameraStateModel()
            {
                Position = Camera.Position,
                LookDirection = Camera.LookDirection,
                UpDirection = Camera.UpDirection,
                FoV = Camera.Width
            };
            _cameraStates.Enqueue(camera);
        }

        /// <summary>
        /// Dequeues the oldest stored state, restores its width, then animates to its position and
        /// directions.
        /// </summary>
        private void RestoreCamera(int animationTime = 0)
        {
            if (!_cameraStates.Any())
            {
                return;
            }

            var camera = _cameraStates.Dequeue();

            Camera.Width = camera.FoV;

            Camera?.AnimateTo(camera.Position, camera.LookDirection, camera.UpDirection, animationTime);
        }

        /// <summary>
        /// Sets camera to see ZY plane, X direction is going away from the camera
        /// </summary>
        private void SetCameraViewZY(int animationTime = 0)
        {
            // Centers on the median of all elements. The view width is the Z extent times
            // ViewAngleRatio, and the camera sits InitialDistance along +X looking back along -X,
            // with Y up.
            var center = GetMedianCenter(-1);
            var centerX = center.X;
            var centerY = center.Y;
            var centerZ = center.Z;
            // GetZWidth returns at least 1, so a width of 0 here can come only from
            // ViewAngleRatio.
            var width = GetZWidth() * ViewAngleRatio;
            Camera.Width = width == 0 ? 50 : width;
            Camera.NearPlaneDistance = -InitialDistance;
            Camera?.AnimateTo(new Point3D(centerX + InitialDistance, centerY, centerZ),
                new Vector3D(-InitialDistance, 0, 0),
                new Vector3D(0, 1, 0), animationTime);
        }

        /// <summary>
        /// Sets camera to see XY plane, Z direction is going away from the camera
        /// </summary>
        private void SetCameraViewXY(int animationTime = 0)
        {
            // Centers on the median of all elements, sizes the view from the X extent, and places
            // the camera InitialDistance along +Z looking along -Z, with Y up.
            var center = GetMedianCenter(-1);
            var centerX = center.X;
            var centerY = center.Y;
            var centerZ = center.Z;
            // GetXWidth gives negative infinity when no point qualifies, so any width that is not
            // positive falls back to 50.
            var width = GetXWidth() * ViewAngleRatio;
            Camera.Width = width > 0 ? width : 50;
            Camera.NearPlaneDistance = -InitialDistance;
            Camera?.AnimateTo(new Point3D(centerX, centerY, centerZ + InitialDistance),
                new Vector3D(0, 0, -InitialDistance),
                new Vector3D(0, 1, 0), animationTime);
        }

        /// <summary>
        /// An index below 0 covers every element, and an index of 0 or more covers that element
        /// alone. Each element's positions are transformed into the scene and kept only inside the
        /// ROI rectangle (X from Left to Right, Y from Bottom to Top), whatever RoiFilter.Enable
        /// is. The median is taken per axis, and the element medians are then averaged. Example:
        /// element medians X 10 and 30 give a center X of 20. An axis with no medians, as with no
        /// elements, is 0.
        /// </summary>
        private Point3D GetMedianCenter(int index = -1)
        {
            var xs = new List<float>();
            var ys = new List<float>();
            var zs = new List<float>();
            var startIndex = index < 0 ? 0 : index;
            var endIndex = index < 0 ? Elements.Count - 1 : index;
            for (var i = startIndex; i <= endIndex; i++)
            {
                var element = Elements[i];
                var v = ((PointGeometryModel3D) element).Geometry.Positions;
                var matrix = element.Transform.Value;
                var points = v.Select(p => new Point3D(p.X, p.Y, p.Z)).ToArray();
                matrix.Transform(points);
                points = points.Where(p =>
                    p.X >= RoiFilter.Left && p.X <= RoiFilter.Right && p.Y >= RoiFilter.Bottom && p.Y <= RoiFilter.Top
                ).ToArray();
                var x = Series.GetMedian(points.Select(p => (float) p.X).ToList());
                if (x.HasValue)
                {
                    xs.Add((float) x.Value);
                }

                var y = Series.GetMedian(points.Select(p => (float) p.Y).ToList());
                if (y.HasValue)
                {
                    ys.Add((float) y.Value);
                }

                var z = Series.GetMedian(points.Select(p => (float) p.Z).ToList());
                if (z.HasValue)
                {
                    zs.Add((float) z.Value);
                }
            }

            var centerX = 0f;
            if (xs.Any())
            {
                centerX = xs.Average();
            }

            var centerY = 0f;
            if (ys.Any())
            {
                centerY = ys.Average();
            }

            var centerZ = 0f;
            if (zs.Any())
            {
                centerZ = zs.Average();
            }

            return new Point3D(centerX, centerY, centerZ);
        }

        /// <summary>
        /// Z range of the raw, untransformed positions over all elements, never less than 1.
        /// Example: Z from -5 to 15 gives 20, and a flat cloud gives 1.
        /// </summary>
        private float GetZWidth()
        {
            var min = float.MaxValue;
            var max = float.MinValue;
            foreach (var element in Elements)
            {
                var v = ((PointGeometryModel3D) element).Geometry.Positions;
                if (v != null && v.Any())
                {
                    var max1 = v.Max(p => p.Z);
                    var min1 = v.Min(p => p.Z);
                    if (max1 > max)
                    {
                        max = max1;
                    }

                    if (min1 < min)
                    {
                        min = min1;
                    }
                }
            }

            // With no points, max - min overflows to negative infinity, and Math.Max turns it into
            // 1.
            return Math.Max(max - min, 1);
        }

        /// <summary>
        /// X range of the raw positions within MaxXYDeviation of the median center X. Example:
        /// center X 0 and points at X -600, -100 and 200 exclude -600, giving 300.
        /// </summary>
        private float GetXWidth()
        {
            var center = GetMedianCenter();
            var max = float.MinValue;
            var min = float.MaxValue;
            foreach (var element in Elements)
            {
                var v = ((PointGeometryModel3D) element).Geometry.Positions;
                if (v != null && v.Any())
                {
                    var points = v.Where(p => Math.Abs(p.X - center.X) < MaxXYDeviation);
                    if (points != null && points.Any())
                    {
                        var max1 = points.Max(p => p.X);
                        var min1 = points.Min(p => p.X);
                        if (max1 > max)
                        {
                            max = max1;
                        }

                        if (min1 < min)
                        {
                            min = min1;
                        }
                    }
                }
            }

            return max - min;
        }

        /// <summary>
        /// Applies only when the ROI filter is enabled and layer mode is off. The ROI corners are
        /// mapped back into the element's own coordinates through the inverted transform. Positions
        /// outside them are then removed from the geometry itself, not just hidden. Matrix3D.Invert
        /// throws when the transform has no inverse.
        /// </summary>
        private void FilterElement(Element3D element)
        {
            if (RoiFilter.Enable && !IsLayerMode)
            {
                var matrix = element.Transform.Value;
                matrix.Invert();

                // The corners lie at Z 0, and only X and Y take part in the comparison below.
                var topLeft = new Point3D(RoiFilter.Left, RoiFilter.Bottom, 0);
                var bottomRight = new Point3D(RoiFilter.Right, RoiFilter.Top, 0);
                // Points are rotated to compare with points from point cloud
                topLeft = matrix.Transform(topLeft);
                bottomRight = matrix.Transform(bottomRight);

                var points = ((PointGeometryModel3D) element).Geometry.Positions.ToPoint3DCollection();
                // A rotation or flip can swap the corners, so the bounds are their minimum and maximum.
                points = points.Where(p =>
                        p.X >= Math.Min(topLeft.X, bottomRight.X) && p.X <= Math.Max(topLeft.X, bottomRight.X) &&
                        p.Y >= Math.Min(topLeft.Y, bottomRight.Y) && p.Y <= Math.Max(topLeft.Y, bottomRight.Y))
                    .ToList();
                ((PointGeometryModel3D) element).Geometry.Positions = new Vector3Collection(points.ToVector3Collection());
            }
        }

        #endregion

        #endregion
    }
}
