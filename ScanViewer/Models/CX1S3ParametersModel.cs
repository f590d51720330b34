/*
 * Holds one scanner type's connection settings, rotation and echo values as bindable properties.
 * Every setter stores the value and then raises PropertyChanged with its own name, so a bound view
 * refreshes on each assignment. The constructor seeds defaults through those same setters. No
 * subscriber can exist yet at that point, so no event reaches anyone.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    public class CX1S3ParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Each setter here passes its property name explicitly, so the CallerMemberName default is
        /// never relied on in this class.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private string _remoteIp;
        private string _localIp;
        private ushort _msopPort;
        private ushort _difopPort;
        private ushort _rotateSpeed;
        private byte[] _macAddress;
        private ushort _echoMode;
        #endregion

        public string RemoteIp
        {
            get => _remoteIp;
            // Setters do not compare with the old value, so assigning an equal value still raises
            // the event.
            set { _remoteIp = value; OnPropertyChanged("RemoteIp"); }
        }
        public string LocalIp
        {
            get => _localIp;
            set { _localIp = value; OnPropertyChanged("LocalIp"); }
        }
        public ushort MsopPort
        {
            get => _msopPort;
            set { _msopPort = value; OnPropertyChanged("MsopPort"); }
        }
        public ushort DifopPort
        {
            get => _difopPort;
            set { _difopPort = value; OnPropertyChanged("DifopPort"); }
        }
        public ushort RotateSpeed
        {
            get => _rotateSpeed;
            set { _rotateSpeed = value; OnPropertyChanged("RotateSpeed"); }
        }
        /// <summary>
        /// The array is held by reference; changing its bytes in place raises no notification, only
        /// assigning a new array does.
        /// </summary>
        public byte[] MacAddress
        {
            get => _macAddress;
            set { _macAddress = value; OnPropertyChanged("MacAddress"); }
        }
        public ushort EchoMode
        {
            get => _echoMode;
            set { _echoMode = value; OnPropertyChanged("EchoMode"); }
        }

        #region Constructor
        public CX1S3ParametersModel()
        {
            RemoteIp = "192.168.0.182";
            LocalIp = "192.168.0.126";
            MsopPort = 2368;
            DifopPort = 2369;
            RotateSpeed = 60;
            // Starts as a zero-filled six-byte array rather than null, so readers can index it
            // without a null check.
            MacAddress = new byte[6];
            EchoMode = 0;
        }
        #endregion
    }
}
