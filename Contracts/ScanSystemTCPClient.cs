/*
 * Sends byte buffers over a TCP connection and delivers replies through the data-received event,
 * optionally reassembling responses of a known length. Connect opens a TcpClient with a receive
 * timeout and keeps its NetworkStream. Send writes to that stream and then always makes one
 * blocking read through CheckData. When Send gets an expected length, the length is queued, and
 * received bytes collect in a byte queue that persists across calls until a response of that size
 * is complete. Handling lets a subclass alter or drop each buffer before the event. Disconnect
 * stops the action, closes the stream and client, then calls the base.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Contracts
{
    /// <summary>
    /// Сетевой клиент для протокола TCP
    /// </summary>
    public class ScanSystemTCPClient : AbstractNetworkClient, IClientSender
    {
        /// <summary>
        /// 16 MiB; CheckData allocates a buffer of this size on every read.
        /// </summary>
        private const UInt32 MAXBUFFERSIZE = 16777216;
        private TcpClient _tcpclient;
        private NetworkStream _ns;
        /// <summary>
        /// Bytes received but not yet delivered; used only while expected lengths are queued, and
        /// kept between Send calls.
        /// </summary>
        private Queue<byte> _buffer = new Queue<byte>();
        /// <summary>
        /// One entry per Send with a positive expectedlength, matched first in, first out against
        /// the byte queue.
        /// </summary>
        private Queue<int> _expectedbuffersize = new Queue<int>();
        const int DEFAULTWAITINGTIMEOUT = 3000;

        public ScanSystemTCPClient() : base()
        {
        }

        public ScanSystemTCPClient(string remotehost, int remoteport) : this(remotehost, remoteport, DEFAULTWAITINGTIMEOUT)
        { }

        public ScanSystemTCPClient(string remotehost, int remoteport, int timeout)
        {
            this.IsInitialized = true;
            this.Name = "TCP client";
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
                    this._tcpclient = new TcpClient();
                    // A read blocks for at most this many milliseconds before throwing, which
                    // CheckData reports as a data timeout.
                    this._tcpclient.ReceiveTimeout = Timeout;
                    _tcpclient.Connect(this._remotehost, this._remoteport);
                    this._ns = _tcpclient.GetStream();
                    this.IsConnected = true;
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения. {1}", this.Name, ex.Message));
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
                result = base.StopAction();

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка при остановке устройства {1}", this.Name, resultstring));
            return result;
        }

        public override bool Disconnect()
        {
            bool result = true;
            if (this._isconnected)
            {
                // The action is stopped first; the stream is then closed before its client.
                StopAction();
                if (this._tcpclient != null)
                {
                    _ns.Close();
                    _tcpclient.Close();
                }
                base.Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Receives each buffer just before delivery; an override may change its contents, replace
        /// it, or set it to null to suppress the event.
        /// </summary>
        protected virtual void Handling(ref byte[] data)
        {
        }

        public override void Dispose()
        {
            Disconnect();
            if (this._tcpclient != null)
            {
                this._tcpclient.Dispose();
                this._tcpclient = null;
            }
            base.Dispose();
        }

        public bool Send(byte[] data, int expectedlength = 0)
        {
            bool result = true;
            if (this.IsConnected == false)
                return false;

            // Null counts as empty; nothing is written but the read still runs, so Send(null)
            // polls for incoming data.
            if (data == null)
                data = new byte[0];
            if (data.Length > 0)
            {
                try
                {
                    _ns.Write(data, 0, data.Length);
                    // The length is queued only after a successful write; 0 or less leaves the
                    // next read to be delivered as it arrives.
                    if (expectedlength > 0)
                        _expectedbuffersize.Enqueue(expectedlength);
                }
                catch { result = false; }
            }
            // The read happens even if the write failed, so bytes already received are still delivered.
            CheckData();
            return result;
        }

        private void CheckData()
        {
            byte[] buf = new byte[MAXBUFFERSIZE];
            Int32 count = 0;
            try
            {
                // Returns whatever has arrived so far, which may be part of one response or span
                // several; if the read throws, count stays 0.
                count = _ns.Read(buf, 0, buf.Length);
            }
            catch
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Время ожидания данных истекло", this.Name));
            }
            // Traced with 10 queued: a 6-byte read buffers 6 and delivers nothing. A following
            // 5-byte read brings the total to 11, so 10 bytes are delivered and 1 stays for the
            // next expected length. At most one response is delivered per call, and even a failed
            // read can deliver bytes already buffered.
            if (_expectedbuffersize.Count > 0)
            {
                for (int i = 0; i < count; i++)
                    _buffer.Enqueue(buf[i]);
                count = _buffer.Count;
                buf = new byte[0];
                if (count >= _expectedbuffersize.Peek())
                {
                    int size = _expectedbuffersize.Dequeue();
                    buf = new byte[size];
                    for (int i = 0; i < size; i++)
                        buf[i] = _buffer.Dequeue();
                }
            }
            else
                Array.Resize(ref buf, count);
            if (buf.Length > 0)
            {
                Handling(ref buf);
                if (buf != null)
                    CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs() { DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtBUFFER, Data = buf });
            }
        }
    }
}
