/*
 * Turns laser scanner frames into a crossing state and raises SensorStatusChanged once that state
 * has held past a timeout. SetParameters must run first: it stores the parameters and derives the
 * sector width, depth and weight threshold. ProcessFrame acts only for intersection sensors. It
 * clones each frame and chains its handling onto a single task, so HandleCrossing runs off the
 * caller's thread one frame at a time. Between frames the state, the time it began and a
 * first-frame flag live in _crossingHandler.
 */
using Contracts.Enums;
using static Contracts.Events;
using static Contracts.Tools.MathTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Contracts.Models
{
    public class MultiSensor: ISensor
    {
        public event SensorStatusChangedEventHandler SensorStatusChanged;

        public const int MAXDEPTH = 8000;
        private int _laserWidth;
        private int _laserHeight;
        private double _thresholdWeight;
        protected MultiSensorParametersModel _parameters;
        protected CaptureModeEnum _captureMode;
        /// <summary>
        /// Holds the last crossing state, the time that state began, and whether the next frame is
        /// the first one seen.
        /// </summary>
        protected Tuple<bool, double, bool> _crossingHandler = new Tuple<bool, double, bool>(false, 0, true);
        private Task _crossingTask = Task.CompletedTask;

        protected void SetParameters(MultiSensorParametersModel parameters)
        {
            _parameters = parameters;
            var maxY = _parameters.LaserScannerCalibrations.MaxY;

            if (maxY == 0)
            {
                maxY = MAXDEPTH;
            }
            
            double angle = 0.0;
            if (_parameters.IsIntersectionSensor)
            {
                angle = _parameters.LaserScannerCalibrations.IntersectionSensorSectorAngle;
            }
            else
            {
                angle = _parameters.LaserScannerCalibrations.SpeedSensorSectorAngle;
            }

            // Chord width of the sector at depth maxY: maxY 300 and a 120-degree angle give 2 ×
            // 300 × tan 60° ≈ 1039.
            _laserWidth = (int)(2 * maxY * Math.Tan((angle / 2) * Math.PI / 180));
            _laserHeight = maxY - _parameters.LaserScannerCalibrations.MinY;
            var area = (double)_laserHeight * _laserWidth;

            // ThresholdWeight is a percent of the sector area; with the defaults, 300 × 1039 × 10
            // / 100 ≈ 31170.
            _thresholdWeight = area * _parameters.ThresholdWeight / 100;
        }

        protected void ProcessFrame(LaserScannerFrameModel frame)
        {
            if (!_parameters.IsIntersectionSensor)
            {
                return;
            }

            // The frame is copied before handing it to a background task, so later changes to the
            // caller's line lists do not reach it. Each task follows the previous frame's, so the
            // crossing state sees the frames one at a time and in order.
            var crossingFrame = (LaserScannerFrameModel)frame.Clone();

            _crossingTask = _crossingTask.ContinueWith(t => HandleCrossing(crossingFrame), TaskScheduler.Default);

        }

        private void HandleCrossing(LaserScannerFrameModel source)
        {
            if (!source.Lines.Any())
            {
                return;
            }

            var time = source.Timestamp;
            var data = new List<Point2D<double>>();

            // The sector is centred on 90 degrees, the +Y direction; a 120-degree sector keeps
            // angles from 30 to 150.
            var startAngle = 90 - _parameters.LaserScannerCalibrations.IntersectionSensorSectorAngle / 2.0;
            var stopAngle = 90 + _parameters.LaserScannerCalibrations.IntersectionSensorSectorAngle / 2.0;

            // Only the first line of the frame is examined.
            int pointsCount = source.Lines[0].Count;

            for (int pointNumber = 0; pointNumber < pointsCount; pointNumber++)
            {
                var point = source.Lines[0][pointNumber];
                var x = point.X;
                var y = point.Y;

                var angle = Math.Atan2(y, x);
                // Atan2 gives -180 to 180 degrees; shifting the part below -90 up by 360 makes the
                // range -90 to 270, so a sector around 90 never wraps.
                if(angle > -Math.PI && angle < -Math.PI / 2)
                {
                    angle += 2 * Math.PI;
                }

                var angleInDegrees = angle * 180 / Math.PI;


                // Each range test applies only when its Enable flag is set; a disabled range
                // accepts every point. A MaxY of zero stands for MAXDEPTH, as in SetParameters.
                if ((y > _parameters.LaserScannerCalibrations.MinY && y <= (_parameters.LaserScannerCalibrations.MaxY == 0 ? MAXDEPTH : _parameters.LaserScannerCalibrations.MaxY)) ||
                   (!_parameters.LaserScannerCalibrations.EnableYRange))
                {
                    if ((x > _parameters.LaserScannerCalibrations.MinX && x <= _parameters.LaserScannerCalibrations.MaxX
                        ) || (!_parameters.LaserScannerCalibrations.EnableXRange))
                    {
                        if (angleInDegrees.CompareTo(startAngle) >= 0 && angleInDegrees.CompareTo(stopAngle) <= 0)
                        {
                            data.Add(new Point2D<double>(x, y));
                        }
                    }

                }
                
            }

            var weight = GetPointsWeight(data);

            if (_parameters.IsIntersectionSensor)
            {
                bool isCrossing = weight >= this._thresholdWeight;

                // On the first frame the state is seeded with this frame's result and time.
                if (_crossingHandler.Item3)
                {
                    _crossingHandler = new Tuple<bool, double, bool>(isCrossing, time, false);
                }

                if (_crossingHandler.Item1 == isCrossing)
                {
                    // Elapsed timestamp units are multiplied by 1000 before the comparison with
                    // StatusChangeTimeout; with the default of 200, a state must last more than
                    // 0.2 units.
                    if ((time - _crossingHandler.Item2) * 1000 > _parameters.StatusChangeTimeout)
                    {                      
                        // A crossing is reported only while capture is stopped, and its end only
                        // while capture is started. In other modes the timer is not reset, so the
                        // event can fire on the first frame after the mode matches.
                        if (isCrossing && _captureMode == Contracts.Enums.CaptureModeEnum.cmSTOPPED)
                        {
                            SensorStatusChanged?.Invoke(this, true);
                            // Storing +infinity as the start time keeps the elapsed time negative
                            // until the state flips and the time is reset.
                            _crossingHandler = new Tuple<bool, double, bool>(isCrossing,
                                double.PositiveInfinity, false); //Сброс таймера
                        }

                        if (!isCrossing &&
                            _captureMode == Contracts.Enums.CaptureModeEnum.cmSTARTED)
                        {
                            SensorStatusChanged?.Invoke(this, false);
                            _crossingHandler = new Tuple<bool, double, bool>(isCrossing,
                                double.PositiveInfinity, false); //Сброс таймера
                        }
                    }
                }
                else
                {
                    // A state change restarts the timer at this frame's time, so a state shorter
                    // than the timeout raises nothing.
                    _crossingHandler = new Tuple<bool, double, bool>(isCrossing,
                        time, false);
                }
            }
        }

        /// <summary>
        /// Weight is the X extent of the accepted points times the sector depth: points from X -50
        /// to 50 at depth 300 weigh 30000, and no points weigh 0.
        /// </summary>
        private float GetPointsWeight(List<Point2D<double>> data)
        {
            float weight = 0;
            if (data.Count > 0)
            {
                var xMin = (float)data.Select(p => p.X).Min();
                var xMax = (float)data.Select(p => p.X).Max();
                weight = _laserHeight * (xMax - xMin);
            }

            return weight;
        }
    }
}
