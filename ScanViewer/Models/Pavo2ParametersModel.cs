/*
 * Holds address, port, rotation speed, an angular range with resolution, and three on/off options
 * as bindable properties, each notifying with its own name on every set. With no constructor,
 * every field keeps its type default: null address, zero numbers, and all three flags false.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    public class Pavo2ParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private string _ip;
        private ushort _port;
        private int _rotateSpeed;
        private double _angleResolution;
        private double _startAngle;
        private double _endAngle;
        private bool _isOutdoor;
        private bool _isEcho;
        private bool _isIntensity;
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
        /// <summary>
        /// An int here, so negative values are accepted, unlike the ushort speeds in several other
        /// models.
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
        /// <summary>
        /// Nothing relates the start and end angles to each other; a start above the end is stored
        /// as given.
        /// </summary>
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
        /// <summary>
        /// The three flags are independent booleans; setting one does not change the others.
        /// </summary>
        public bool IsOutdoor
        {
            get => _isOutdoor;
            set { _isOutdoor = value; OnPropertyChanged("IsOutdoor"); }
        }
        public bool IsEcho
        {
            get => _isEcho;
            set { _isEcho = value; OnPropertyChanged("IsEcho"); }
        }
        public bool IsIntensity
        {
            get => _isIntensity;
            set { _isIntensity = value; OnPropertyChanged("IsIntensity"); }
        }
    }
}
