/*
 * Holds one scanner type's remote and local addresses, two ports, rotation speed and a hardware
 * address as bindable properties. Each setter stores its value and raises PropertyChanged with the
 * property's name. The constructor assigns defaults through those setters, so no field is left
 * null. Unlike the similar CX1S3 model, there is no echo-mode value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    public class LSHS1ParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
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
        #endregion

        public string RemoteIp
        {
            get => _remoteIp;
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
        /// The array is held by reference, so editing its bytes in place raises no notification;
        /// only assigning a new array does.
        /// </summary>
        public byte[] MacAddress
        {
            get => _macAddress;
            set { _macAddress = value; OnPropertyChanged("MacAddress"); }
        }

        #region Constructor
        public LSHS1ParametersModel()
        {
            RemoteIp = "192.168.1.200";
            LocalIp = "192.168.1.102";
            // The two ports default to adjacent numbers, 2368 and 2369, the same pair the CX1S3
            // model uses.
            MsopPort = 2368;
            DifopPort = 2369;
            RotateSpeed = 40;
            // Zero-filled six-byte array, so consumers can index all six positions without a null
            // check.
            MacAddress = new byte[6];
        }
        #endregion

    }
}
