/*
 * Wraps the lower-level _3iT1 device and adapts it to the shared IClient contract. Connect,
 * StartAction, StopAction and Disconnect forward to the device, and device errors are re-raised
 * with this client's Name as a prefix. Each device frame goes through DataReceivedHandler, which
 * filters points by angle and distance and converts them from polar to Cartesian. It then raises
 * DataReceived with a _3iT1ScannerFrameModel. The filter settings come from _deviceParameters,
 * which GetActionParameters fills lazily and SetActionParameters replaces. StartAction arms
 * _isInitialFrame so that frame timestamps count from the first frame after each start.
 */
using System;
using System.ComponentModel;
using _3iT1Lib.Models;
using Contracts;
using static Contracts.Events;

namespace _3iT1ScannerLib.Models
{
    public class _3iT1Scanner : IClient, INotifyPropertyChanged, IDisposable
    {
        private _3iT1Lib.Models._3iT1 _device;
        private DateTime _startTime;
        private bool _isInitialFrame;
        private _3iT1ScannerParametersModel _deviceParameters;

        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public _3iT1Scanner(string address, ushort port)
        {
            Name = "3iT1Scanner";

            // The handlers attached here stay attached until Dispose detaches them.
            _device = new _3iT1(address, port);
            _device.DataReceived += DataReceivedHandler;
            _device.ErrorRaised += ErrorRaisedHandler;
        }

        public string Name
        {
            get 
            { 
                return _name; 
            }
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Name"));
            }
        }

        public bool IsConnected { get => _device.IsConnected; }
        public bool IsStarted { get => _device.IsStarted; }

        public event ErrorRaisedEventHandler ErrorRaised;
        public event DataReceivedEventHandler DataReceived;

        /// <summary>
        /// Reads from the device only once, while _deviceParameters is null, and copies just
        /// FrameRate. AngleSpread and DistanceMax stay 0, which turns both filters off. If the
        /// device returns no _3iT1ParametersModel, the result is { null }. The method returns true
        /// in every case.
        /// </summary>
        public bool GetActionParameters(ref object[] args)
        {
            if (_deviceParameters == null)
            {
                object[] parameters = new object[0];
                _device.GetActionParameters(ref parameters);

                foreach (var parameter in parameters)
                {
                    if (parameter is _3iT1ParametersModel parametersModel)
                    {
                        _deviceParameters = new _3iT1ScannerParametersModel()
                        {
                            FrameRate = parametersModel.FrameRate
                        };
                    }
                }
            }

            args = new object[] { _deviceParameters } ;
            return true;
        }

        /// <summary>
        /// A null or empty argument list, or a first argument of another type, changes nothing and
        /// returns true.
        /// </summary>
        public bool SetActionParameters(params object[] args)
        {
            var result = true;

            if (args == null)
            {
                args = new object[0];
            }

            if (args.Length > 0 && args[0] is _3iT1ScannerParametersModel)
            {
                _deviceParameters = args[0] as _3iT1ScannerParametersModel;

                // A FrameRate of 0 still replaces the stored filters, but nothing is sent to the
                // device, so the device keeps its current rate.
                if (result && _device != null && _deviceParameters.FrameRate > 0)
                {
                    result = _device.SetActionParameters(new _3iT1ParametersModel { FrameRate = _deviceParameters.FrameRate });
                }
            }

            return result;
        }

        public bool Connect()
        {
            var result = _device != null;

            if (result)
            {                
                result = _device.Connect();
            }

            return result;
        }

        public bool StartAction()
        {
            var result = _device != null;

            if (result)
            {
                // This is set before the device starts so that the first frame arriving afterwards
                // resets _startTime.
                _isInitialFrame = true;
                result = _device.StartAction();
            }
            return result;
        }

        public bool StopAction()
        {
            var result = _device != null;

            if (result)
            {
                result = _device.StopAction();
            }

            return result;
        }

        public bool Disconnect()
        {
            var result = _device != null;

            if (result)
            {
                result = _device.Disconnect();
            }

            return result;
        }

        public void Dispose()
        {
            if (_device != null)
            {
                // The device is disconnected before the handlers are removed, so any error raised
                // while disconnecting is still forwarded.
                _device.Disconnect();
                _device.DataReceived -= DataReceivedHandler;
                _device.ErrorRaised -= ErrorRaisedHandler;
                _device.Dispose();
            }
        }

        /// <summary>
        /// Non-frame payloads are dropped. Until GetActionParameters or SetActionParameters sets
        /// _deviceParameters, no angle or distance filter is applied.
        /// </summary>
        private void DataReceivedHandler(object sender, NetworkDataReceivedEventArgs e)
        {
            var frame = e.Data as _3iT1FrameModel;
            if (frame != null)
            {
                var timestamp = DateTime.Now;
                if (_isInitialFrame)
                {
                    _startTime = timestamp;
                    _isInitialFrame = false;
                }

                var num_points = frame.Points.Count;

                // The default window of -90 to 270 spans a full 360 degrees.
                var minangle = -90f;
                var maxangle = 270f;
                if (_deviceParameters?.AngleSpread > 0)
                {
                    // The window is centred on 90 degrees. For example, an AngleSpread of 120
                    // gives 30 to 150, and points outside it are skipped.
                    minangle = 90 - _deviceParameters.AngleSpread / 2f;
                    maxangle = 90 + _deviceParameters.AngleSpread / 2f;
                }

                var maxdistance = float.MaxValue;
                if (_deviceParameters?.DistanceMax > 0)
                {
                    maxdistance = _deviceParameters.DistanceMax;
                }

                var result = new _3iT1ScannerFrameModel();
                // This is seconds since the first frame after StartAction. For example, a frame
                // 0.5 s after that first frame gets 0.5.
                result.LaserScanerFrame.Timestamp = (timestamp - _startTime).TotalSeconds;
                for (var i = 0; i < num_points; i++)
                {
                    var angle = frame.Points[i].Angle;

                    if (angle < minangle || angle > maxangle)
                    {
                        continue;
                    }

                    // The angle is converted to radians for Math.Cos and Math.Sin. For example, 90
                    // degrees at distance 2 gives X ≈ 0 and Y = 2.
                    var angle_radian = angle * Math.PI / 180;
                    var distance = frame.Points[i].Radius;

                    if (distance > maxdistance)
                    {
                        continue;
                    }
                    var intensity = frame.Points[i].Intensity;

                    // RawPoints and Lines[0] receive points in the same order and only for points
                    // that pass both filters, so their indices match.
                    result.RawPoints.Add(new RawPointModel
                    {
                        Azimuth = angle,
                        Distance = distance,
                        Intensity = intensity
                    });
                    // Lines[0] always exists because the _3iT1ScannerFrameModel constructor
                    // creates a single empty line.
                    result.LaserScanerFrame.Lines[0].Add(new Contracts.Tools.MathTools.Point3D<double>
                    {
                        X = distance * Math.Cos(angle_radian),
                        Y = distance * Math.Sin(angle_radian),
                        Intensity = intensity
                    });
                }

                DataReceived?.Invoke(this, new NetworkDataReceivedEventArgs
                {
                    DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtANY,
                    Data = result
                });
            }
        }

        private void ErrorRaisedHandler(object sender, ErrorRaisedEventArgs e)
        {
            // For example, with the default Name a device error "timeout" becomes "3iT1Scanner:
            // timeout".
            ErrorRaised?.Invoke(this, new ErrorRaisedEventArgs("{0}: {1}", Name, e.ErrorText));
        }
    }
}
