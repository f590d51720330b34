/*
 * Performs request-reply exchanges over UDP and returns each reply directly to the caller instead
 * of raising a data event. Connect binds a UdpClient to the local port, sets its receive timeout
 * and fixes the remote endpoint. Send transmits one datagram and blocks for one reply datagram.
 * Nothing is buffered between calls, so each reply must fit in a single datagram. A receive
 * timeout raises the error event and makes Send return an empty array.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Contracts
{
    /// <summary>
    /// Сетевой клиент для протокола UDP
    /// </summary>
    public class ScanSystemUDPClient2 : AbstractNetworkClient
    {
        private UdpClient _udpclient;
        private int _localport;
        /// <summary>
        /// The port bound in Connect; with 0 the system picks a free port. The setter raises a
        /// property-change notification.
        /// </summary>
        public int LocalPort
        {
            get { return _localport; }
            protected set
            {
                _localport = value;
                OnPropertyChanged("LocalPort");
            }
        }
        private Queue<byte> _buffer = new Queue<byte>();
        const int DEFAULTWAITINGTIMEOUT = 3000;

        public ScanSystemUDPClient2() : base()
        {
        }

        public ScanSystemUDPClient2(int localport, string remotehost, int remoteport) : this(localport, remotehost, remoteport, DEFAULTWAITINGTIMEOUT)
        { }

        public ScanSystemUDPClient2(int localport, string remotehost, int remoteport, int timeout)
        {
            this.IsInitialized = true;
            this.Name = "UDP client";
            this.LocalPort = localport;
            this.RemoteHost = remotehost;
            this.RemotePort = remoteport;
            this.Timeout = timeout;
            // Zero or negative timeouts fall back to 3000 ms.
            if (Timeout <= 0)
                Timeout = DEFAULTWAITINGTIMEOUT;
        }

        public override bool SetActionParameters(params object[] args)
        {
            bool result = true;
            // While disconnected, the parameters are not forwarded and true is returned.
            if (IsConnected == false)
                return result;

            if (args.Length > 0) { }

            if (result)
                result = base.SetActionParameters(args);
            return result;
        }

        public override bool Connect()
        {
            bool result = true;
            if (CanConnect)
            {
                this.IsConnecting = true;
                try
                {
                    // Binds on all local interfaces; a port already in use makes the constructor
                    // throw into the catch below.
                    this._udpclient = new UdpClient(_localport);
                    // Receive in Send throws after this many milliseconds, which yields the
                    // timeout error and an empty result.
                    this._udpclient.Client.ReceiveTimeout = Timeout;
                    // Sets the default destination required by the endpoint-less Send overload; no
                    // packet is exchanged here.
                    _udpclient.Connect(this._remotehost, this._remoteport);
                    this.IsConnected = true;
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", this.Name, ex.Message));
                    // The client exists when binding succeeded but Connect failed; it is null when
                    // the constructor threw.
                    this._udpclient?.Close();
                    result = false;
                    this.IsConnected = false;
                }

                this.IsConnecting = false;
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения.", this.Name));
                result = false;
            }
            return result;
        }

        public override bool StartAction()
        {
            bool result = true;
            string resultstring = "";

            // The base is called only when not started yet, so a repeated start just returns true.
            if (_isstarted == false)
                result = base.StartAction();

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка при запуске устройства {1}", this.Name, resultstring));
            return result;
        }

        public override bool StopAction()
        {
            bool result = true;
            string resultstring = "";

            if (this._isstarted == true)
                base.StopAction();

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка при остановке устройства {1}", this.Name, resultstring));
            return result;
        }

        public override bool Disconnect()
        {
            bool result = true;
            if (this._isconnected)
            {
                // The action is stopped before the socket is closed, and the base Disconnect runs
                // last.
                this.StopAction();
                this._udpclient.Close();
                base.Disconnect();
            }
            return result;
        }

        public override void Dispose()
        {
            this.Disconnect();
            if (this._udpclient != null)
            {
                this._udpclient.Dispose();
                this._udpclient = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Returns an empty array when disconnected or when no datagram arrives within Timeout; a
        /// null or empty request sends nothing but still waits for one datagram.
        /// </summary>
        public byte[] Send(byte[] data)
        {
            byte[] result = new byte[0];
            if (this.IsConnected == false)
                return result;

            if (data == null)
                data = new byte[0];
            if (data.Length > 0)
                _udpclient.Send(data, data.Length);
            try
            {
                IPEndPoint remoteep = new IPEndPoint(IPAddress.Any, 0);
                // Any datagram not read stays in the socket's queue, so a reply that arrives after
                // a timeout is returned by the next call.
                result = this._udpclient.Receive(ref remoteep);
            }
            catch
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Время ожидания данных истекло", this.Name));
            }
            return result;
        }
    }
}
