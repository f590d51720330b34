using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    /// <summary>
    /// XTL302 parameters, including the network mask and gateway. The angles are ushort, so they
    /// cannot be negative.
    /// </summary>
    public class XTL302ParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private string _ip;
        private string _mask;
        private string _gateway;
        private ushort _port;
        private ushort _startAngle;
        private ushort _endAngle;
        /// <summary>
        /// Byte range limits this to 0..255.
        /// </summary>
        private byte _pointsPerDegree;
        private byte _rotateSpeed;
        private bool _enableIntensity;
        #endregion

        public string Ip
        {
            get => _ip;
            set { _ip = value; OnPropertyChanged("Ip"); }
        }
        public string Mask
        {
            get => _mask;
            set { _mask = value; OnPropertyChanged("Mask"); }
        }
        public string Gateway
        {
            get => _gateway;
            set { _gateway = value; OnPropertyChanged("Gateway"); }
        }
        public ushort Port
        {
            get => _port;
            set { _port = value; OnPropertyChanged("Port"); }
        }
        public ushort StartAngle
        {
            get => _startAngle;
            set { _startAngle = value; OnPropertyChanged("StartAngle"); }
        }
        public ushort EndAngle
        {
            get => _endAngle;
            set { _endAngle = value; OnPropertyChanged("EndAngle"); }
        }
        public byte PointsPerDegree
        {
            get => _pointsPerDegree;
            set { _pointsPerDegree = value; OnPropertyChanged("PointsPerDegree"); }
        }
        public byte RotateSpeed
        {
            get => _rotateSpeed;
            set { _rotateSpeed = value; OnPropertyChanged("RotateSpeed"); }
        }
        public bool EnableIntensity
        {
            get => _enableIntensity;
            set { _enableIntensity = value; OnPropertyChanged("EnableIntensity"); }
        }
    }
}
