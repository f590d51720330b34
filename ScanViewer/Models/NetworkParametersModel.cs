/*
 * Holds the network connection values for one scanner entry: a remote address, two ports and a
 * timeout. Defaults are set by field initializers, so constructing an instance raises no events.
 * Each setter notifies with its own property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScanViewer.Models
{
    public class NetworkParametersModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private string _remoteAddress = "192.168.0.101";
        /// <summary>
        /// Both ports start at the same value, 1024.
        /// </summary>
        private ushort _msopPort = 1024;
        private ushort _difopPort = 1024;
        /// <summary>
        /// As a ushort, the timeout can hold at most 65535.
        /// </summary>
        private ushort _timeout = 5000;
        #endregion

        /// <summary>
        /// Setters store any string unchanged; no address format is checked here.
        /// </summary>
        public string RemoteAddress
        {
            get => _remoteAddress;
            set { _remoteAddress = value; OnPropertyChanged("RemoteAddress"); }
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
        public ushort Timeout
        {
            get => _timeout;
            set { _timeout = value; OnPropertyChanged("Timeout"); }
        }
    }
}
