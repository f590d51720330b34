/*
 * Talks to a scanning system over TCP in a blocking request and reply style. Connect opens a new
 * TcpClient whose ReceiveTimeout is set to Timeout. Send writes a request and then performs one
 * read on the same thread, raising DataReceived with whatever bytes that read returned. No
 * background thread exists: StartAction and StopAction only toggle the base IsStarted flag, and
 * SetActionParameters stores arguments only while connected. Calls go constructor with host and
 * port, Connect, then Send.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace Contracts
{
    /// <summary>
    /// Этот класс представляет собой отказоустойчивый класс клиентского соединения со сканирующей системой
    /// </summary>
    public class ScanSystemTCPClient2 : AbstractNetworkClient
    {
        /// <summary>
        /// Максимальный размер буфера данных, в байтах
        /// </summary>
        private const uint MAXBUFFERSIZE = 0x1000000; // 16M
        /// <summary>
        /// Время ожидания получения результата от сервера (мсек)
        /// </summary>
        private const int DEFAULTWAITINGTIMEOUT = 3000;

        /// <summary>
        /// Leaves IsInitialized false, so CanConnect stays false and Connect reports an error.
        /// </summary>
        public ScanSystemTCPClient2()
        {
        }

        public ScanSystemTCPClient2(string remotehost, int remoteport) : this(remotehost, remoteport, DEFAULTWAITINGTIMEOUT)
        { }

        /// <summary>
        /// A timeout of zero or below becomes 3000 ms; the value is later used as the socket
        /// receive timeout.
        /// </summary>
        public ScanSystemTCPClient2(string remotehost, int remoteport, int timeout)
        {
            IsInitialized = true;
            Name = "TCP client";
            RemoteHost = remotehost;
            RemotePort = remoteport;
            Timeout = timeout;
            if (Timeout <= 0)
            {
                Timeout = DEFAULTWAITINGTIMEOUT;
            }
        }

        /// <summary>
        /// A fresh TcpClient is created on every Connect; Dispose releases the last one.
        /// </summary>
        private TcpClient _tcpclient = null;
        /// <summary>
        /// Поток сокета
        /// </summary>
        private NetworkStream _ns = null;

        /// <summary>
        /// Буфер временного хранения данных, полученных из сокета
        /// </summary>
        private Queue<byte> _buffer = new Queue<byte>();

        /// <summary>
        /// Принимает параметры действия.<br></br>
        /// Требует наличие подключения к удаленному хосту .
        /// </summary>
        /// <param name="args">Массив параметров действия</param>
        /// <returns> true, если параметры установлены<br>false в противном случае</br> </returns>
        public override bool SetActionParameters(params object[] args)
        {
            bool result = true;

            // When not connected, this returns true without storing the arguments.
            if (!IsConnected)
                return result;

            if (result)
            {
                result = base.SetActionParameters(args);
            }

            return result;
        }
        /// <summary>
        /// Устанавливает соединение клиента с сервером *<seealso cref="StartAction"/>
        /// </summary>
        public override bool Connect()
        {
            bool result = true;
            if (CanConnect)
            {
                IsConnecting = true;
                try
                {
                    _tcpclient = new TcpClient();
                    // Set before connecting, so a read with no reply throws after Timeout ms
                    // instead of blocking indefinitely.
                    _tcpclient.ReceiveTimeout = Timeout;
                    _tcpclient.Connect(_remotehost, _remoteport);
                    _ns = _tcpclient.GetStream();
                    IsConnected = true;
                }
                catch (Exception e)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " +
                        "Устройство недоступно для подключения. {1}", Name, e.Message));
                    result = false;
                    IsConnected = false;
                }
                IsConnecting = false;
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " +
                    "Устройство недоступно для подключения.", Name));
                result = false;
            }
            return result;
        }
        public override bool StartAction()
        {
            bool result = true;
            string mess = "";
            if (!_isstarted)
            {
                // The base sets IsStarted only when connected and returns true either way.
                result = base.StartAction();
            }

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " + "Ошибка при запуске устройства {1}", Name, mess));

            return result;
        }

        public override bool StopAction()
        {
            bool result = true;
            string mess = "";
            if (_isstarted)
            {
                result = base.StopAction();
            }

            if (!result)
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: " + "Ошибка при остановке устройства {1}", Name, mess));

            return result;
        }
        /// <summary>
        /// Закрывает соединение по протоколу TCP
        /// </summary>
        public override bool Disconnect()
        {
            if (_isconnected)
            {
                // StopAction only clears the started flag here; the stream and client are then
                // closed, and the base clears IsConnected.
                StopAction();
                if (_tcpclient != null)
                {
                    _ns.Close();
                    _tcpclient.Close();
                }

                base.Disconnect();
            }
            return true;
        }

        public override void Dispose()
        {
            // Disconnect runs first, so the StopAction and Disconnect calls made by base.Dispose
            // find both flags already false and do nothing.
            Disconnect();
            if (_tcpclient != null)
            {
                _tcpclient.Dispose();
                _tcpclient = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Отправляет данные по сокету и ожидает ответ
        /// </summary>
        /// <param name="data">Сообщения, которые нужно отправить черех сокет</param>
        /// <returns>True, если отправка выполнена успешно</returns>
        public bool Send(byte[] data)
        {
            bool result = true;

            if (!IsConnected)
                return false;
            // Null is treated as empty: nothing is written, yet CheckData still reads, so
            // Send(null) just waits for data the server sends on its own.
            if (data == null)
            {
                data = new byte[0];
            }
            if (data.Length > 0)
            {
                try
                {
                    // A write failure sets the result to false but still falls through to the
                    // read.
                    _ns.Write(data, 0, data.Length);
                }
                catch { result = false; }
            }

            CheckData();

            return result;
        }

        private void CheckData()
        {
            // Each call allocates a 16 MiB buffer for a single Read, which returns what has
            // arrived so far, so a reply split across packets may come back in parts over several
            // Sends.
            byte[] responsedata = new byte[MAXBUFFERSIZE];
            int outbytecount = 0;
            try
            {
                // On timeout or a broken connection Read throws; the error is reported and
                // outbytecount stays 0.
                outbytecount = _ns.Read(responsedata, 0, responsedata.Length);
            }
            catch
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Время ожидания данных истекло", Name));
            }
            // The buffer is trimmed to the bytes actually read; zero bytes, from a timeout or from
            // the server closing, raises no DataReceived.
            Array.Resize(ref responsedata, outbytecount);

            if (responsedata.Length > 0)
            {
                CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs
                {
                    DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtBUFFER,
                    Data = responsedata
                });
            }
        }

    }
}
