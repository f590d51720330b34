/*
 * Holds address, port, rotation speed, an angular range, a resolution and a correction value as
 * bindable properties, each raising PropertyChanged with its own name on every set. The
 * constructor sets only RotateSpeed and AngleCorrection. Ip is left null, Port is left 0, and the
 * remaining doubles are left 0.0.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    public class LSD102AParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private string _ip;
        private ushort _port;
        private ushort _rotateSpeed;
        private double _angleResolution;
        private double _startAngle;
        private double _endAngle;
        /// <summary>
        /// Only this and the rotation speed get explicit defaults; the other fields rely on type
        /// defaults.
        /// </summary>
        private double _angleCorrection;
        #endregion

        public string Ip
        {
            get => _ip;
            set { _ip = value; OnPropertyChanged("Ip"); }
        }
        public ushort Port
        {
            get => _port;
            set { _port = value; OnPropertyChanged("Port"); }
        }
        public ushort RotateSpeed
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
        public double EndAngle
        {
            get => _endAngle;
            set { _endAngle = value; OnPropertyChanged("EndAngle"); }
        }
        public double AngleCorrection
        {
            get => _angleCorrection;
            set { _angleCorrection = value; OnPropertyChanged("AngleCorrection"); }
        }

        public LSD102AParametersModel()
        {
            // Going through the setters raises events, but no handler can be attached during
            // construction, so none are observed.
            RotateSpeed = 50;
            AngleCorrection = 0;
        }
    }
}
