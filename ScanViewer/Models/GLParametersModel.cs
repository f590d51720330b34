/*
 * Holds rotation speed and an angular range with its resolution for one scanner type, each raising
 * PropertyChanged when set. The constructor assigns the defaults through the setters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    public class GLParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private int _rotateSpeed;
        private double _angleResolution;
        private double _startAngle;
        private double _stopAngle;
        #endregion

        /// <summary>
        /// RotateSpeed is an int here, so unlike the ushort versions in other models it accepts
        /// negative values.
        /// </summary>
        public int RotateSpeed
        {
            get => _rotateSpeed;
            set { _rotateSpeed = value; OnPropertyChanged("RotateSpeed"); }
        }
        public double AngleResolution
        {
            get => _angleResolution;
            set { _angleResolution = value; OnPropertyChanged("AngleResolution"); }
        }
        public double StartAngle
        {
            get => _startAngle;
            set { _startAngle = value; OnPropertyChanged("StartAngle"); }
        }
        public double StopAngle
        {
            get => _stopAngle;
            set { _stopAngle = value; OnPropertyChanged("StopAngle"); }
        }

        #region Constructor
        public GLParametersModel()
        {
            // The default range runs from -45 to 225, a span of 270. At the 0.25 resolution that
            // gives 270 / 0.25 = 1080 steps.
            RotateSpeed = 100;
            AngleResolution = 0.25;
            StartAngle = -45;
            StopAngle = 225;
        }
        #endregion

    }
}
