/*
 * Holds a network endpoint's settings (active flag, IP address, port, listen port and timeout) as
 * bindable properties whose setters raise PropertyChanged with the property's name on every
 * assignment.
 */
using System;
using System.ComponentModel;
namespace Contracts.Models
{
    public class NetworkParametersModel : INotifyPropertyChanged
    {
        bool _isactive;
        string _ipaddress;
        UInt16 _port;
        UInt16 _listenport;
        uint _timeout;

        public event PropertyChangedEventHandler PropertyChanged;

        public NetworkParametersModel()
        {
            // The constructor goes through the setters, so each default also raises
            // PropertyChanged, though no outside handler can be attached during construction.
            IsActive = true;
            // Defaults are the loopback address, with port, listen port and timeout all zero; the
            // setters store any value given without checking it.
            IpAddress = "127.0.0.1";
            Port = 0;
            ListenPort = 0;
            Timeout = 0;
        }
 
        public bool IsActive
        {
            get
            {
                return _isactive;
            }
            set
            {
                _isactive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive"));
            }
        }

        public string IpAddress
        {
            get
            {
                return _ipaddress;
            }
            set
            {
                _ipaddress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IpAddress"));
            }
        }
        public UInt16 Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Port"));
            }
        }
        public UInt16 ListenPort
        {
            get
            {
                return _listenport;
            }
            set
            {
                _listenport = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListenPort"));
            }
        }
        /// <summary>
        /// Unsigned, so it cannot be negative; zero is the default.
        /// </summary>
        public uint Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Timeout"));
            }
        }
    }
}
