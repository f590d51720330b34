/*
 * Exchanges UDP datagrams with one remote endpoint from a set local port and reports replies
 * through the data-received event. Connect binds a UdpClient to the local port, sets its receive
 * timeout and fixes the remote endpoint. Send transmits one datagram and then receives one through
 * CheckData, blocking up to the timeout. Optional expected lengths reassemble responses that span
 * several datagrams, using a byte queue that persists between calls. Handling lets a subclass
 * alter or drop each buffer before the event is raised.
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
    public class ScanSystemUDPClient : AbstractNetworkClient, IClientSender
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
        /// <summary>
        /// Bytes not yet delivered, kept across Send calls while expected lengths are queued.
        /// </summary>
        private Queue<byte> _buffer = new Queue<byte>();
        /// <summary>
        /// Expected response lengths in the order Send queued them; each is consumed once that many
        /// bytes are buffered.
        /// </summary>
        private Queue<int> _expectedbuffersize = new Queue<int>();
        const int DEFAULTWAITINGTIMEOUT = 3000;

        public ScanSystemUDPClient() : base()
        {
        }

        public ScanSystemUDPClient(int localport, string remotehost, int remoteport)
            : this(localport, remotehost, remoteport, DEFAULTWAITINGTIMEOUT)
        {
        }

        public ScanSystemUDPClient(int localport, string remotehost, int remoteport, int timeout)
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
                    // Binds on all local interfaces; if the port is already taken, the constructor
                    // throws and the catch below reports it.
                    this._udpclient = new UdpClient(_localport);
                    // Receive throws after this many milliseconds without a datagram, which
                    // CheckData reports as a timeout.
                    this._udpclient.Client.ReceiveTimeout = Timeout;
                    // Sets the default destination that the endpoint-less Send overload needs; no
                    // packet is exchanged here.
                    _udpclient.Connect(this._remotehost, this._remoteport);
                    this.IsConnected = true;
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", this.Name, ex.Message));
                    // The client exists when binding succeeded but Connect failed; it is null when
                    // the constructor itself threw.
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
                StopAction();
                // The action is stopped before the socket is closed, and the base Disconnect runs
                // last.
                this._udpclient.Close();
                base.Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Receives each buffer just before delivery; an override may change it, replace it, or set
        /// it to null to suppress the event.
        /// </summary>
        protected virtual void Handling(ref byte[] data)
        {
        }

        public override void Dispose()
        {
            Disconnect();
            if (this._udpclient != null)
            {
                this._udpclient.Dispose();
                this._udpclient = null;
            }
            base.Dispose();
        }

        public bool Send(byte[] data, int expectedlength = 0)
        {
            bool result = true;
            if (this.IsConnected == false)
                return false;

            if (data == null)
                data = new byte[0];
            if (data.Length > 0)
            {
                // The length is queued before the datagram goes out; there is no try here, so a
                // socket error while sending propagates to the caller.
                if (expectedlength > 0)
                    this._expectedbuffersize.Enqueue(expectedlength);
                _udpclient.Send(data, data.Length);
            }
            // Runs even for empty data, so Send(null) waits for one datagram without sending
            // anything.
            CheckData();
            return result;
        }

        private void CheckData()
        {
            byte[] buf = new byte[0];
            Int32 count;
            try
            {
                IPEndPoint remoteep = new IPEndPoint(IPAddress.Any, 0);
                // Receive returns exactly one datagram and overwrites remoteep with its sender; on
                // timeout it throws and buf stays empty.
                buf = this._udpclient.Receive(ref remoteep);
            }
            catch
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Время ожидания данных истекло", this.Name));
            }
            count = buf.Length;
            // Traced with 8 queued: a 5-byte datagram delivers nothing. A second 5-byte datagram
            // makes 10 buffered, so 8 bytes are delivered and 2 wait for the next queued length.
            if (this._expectedbuffersize.Count > 0)
            {
                for (int i = 0; i < count; i++)
                    this._buffer.Enqueue(buf[i]);
                count = this._buffer.Count;
                buf = new byte[0];
                if (count >= this._expectedbuffersize.Peek())
                {
                    int size = this._expectedbuffersize.Dequeue();
                    buf = new byte[size];
                    for (int i = 0; i < size; i++)
                        buf[i] = this._buffer.Dequeue();
                }
            }
            // Without queued lengths the datagram is delivered whole; an empty buffer from a
            // timeout raises no data event.
            if (buf.Length > 0)
            {
                Handling(ref buf);
                if (buf != null)
                    CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs() { DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtBUFFER, Data = buf});
            }
        }
    }
}
