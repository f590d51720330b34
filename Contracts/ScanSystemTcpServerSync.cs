/*
 * Accepts TCP connections on LocalPort, 7000 by default, on every local interface and forwards the
 * bytes each client sends through DataReceived. A background thread polls for pending connections
 * and serves one client at a time until it disconnects, then raises ConnectionLostEvent and goes
 * back to polling. The current client's stream is kept in _ns, so Send, called from another
 * thread, can reply to it. Start and Stop flip IsStarted, which both loops check.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Contracts
{
    /// <summary>
    /// Синхронный TCP сервер, принимает данные от подключенного клиента и передает их через событие DataReceived
    /// </summary>
    public class ScanSystemTcpServerSync : AbstractNetworkServer
    {
        /// <summary>
        /// Сервер
        /// </summary>
        TcpListener _server = null;
        /// <summary>
        /// Слушающий поток
        /// </summary>
        Thread _listenThread = null;
        /// <summary>
        /// Байтовый поток данных сервера
        /// </summary>
        NetworkStream _ns;

        /// <summary>
        /// Порт сервера по умолчанию
        /// </summary>
        private const ushort DEFAULTLOCALPORT = 7000;
        /// <summary>
        /// Время ожидания кадра по умолчанию (мсек)
        /// </summary>
        private const ushort DEFAULTK4AFRAMETIMEOUT = 1000;
        /// <summary>
        /// Размер посылки по умолчанию
        /// </summary>
        private const uint MAXBUFFERSIZE = 256;

        public ScanSystemTcpServerSync() : this(DEFAULTLOCALPORT)
        { }
        public ScanSystemTcpServerSync(ushort localport)
        {
            LocalPort = localport;
            // Raises PropertyChanged for IsStarted and CanConnect even though the value is already
            // false.
            IsStarted = false;
        }

        /// <summary>
        /// Команда для дочернего устройства/ внешнего сервиса
        /// </summary>
        public enum K4ACommandEnum
        {
            K4A_SETCONFIG = 1,
            K4A_STARTCAPTURE = 2,
            K4A_GETCOLORANDDEPTHFRAME = 3,
            K4A_STOPCAPTURE = 4
        }

        #region Серверные функции
        /// <summary>
        /// Запускает прослушивание сетевых подключений и принятия клиентов<br></br>
        /// *<seealso cref="ListenThread"/>
        /// </summary>
        public bool Start()
        {
            if (!IsStarted)
            {
                // Start throws if the port can't be bound; the exception reaches the caller with
                // IsStarted still false.
                _server = new TcpListener(IPAddress.Any, LocalPort);
                _server.Start();
                // Set before the thread starts, because ListenThread exits as soon as it sees
                // IsStarted false.
                IsStarted = true;

                _listenThread = new Thread(ListenThread);
                _listenThread.IsBackground = true;
                _listenThread.Start();
            }
            return true;
        }
        /// <summary>
        /// Останавливает работу алгоритма прослушивания сетевых подключений и принятия клиентов
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            if (IsStarted)
            {
                // Dropping the flag ends the accept loop; a client read already under way still
                // finishes its current Read before the check below sees the change.
                IsStarted = false;
                if (_server != null)
                    _server.Stop();
            }
            return true;
        }


        /// <summary>
        /// Отправляет данные по сокету подключенному клиенту
        /// </summary>
        /// <param name="data">Сообщения, которые нужно отправить черех сокет</param>
        /// <returns>True, если отправка выполнена успешно</returns>
        public bool Send(byte[] data)
        {
            bool result = true;
            // With no connected client this returns false; Write errors are not caught here and
            // reach the caller.
            if (_ns != null)
            {
                _ns.Write(data, 0, data.Length);
            }
            else
                result = false;

            return result;
        }

        private void ListenThread()
        {
            while (IsStarted)
            {
                try
                {
                    // Polling Pending instead of blocking in Accept lets the loop notice Stop;
                    // while no client is waiting, the loop spins without sleeping.
                    if (_server.Pending())
                    {
                        // _ns is set to the accepted client's stream, so Send can reach it while
                        // this thread reads.
                        using (TcpClient s = _server.AcceptTcpClient())
                        using (NetworkStream ns = _ns = s.GetStream())
                        {
                            try
                            {
                                IPEndPoint client = (IPEndPoint)s.Client.RemoteEndPoint;
                                Trace.WriteLine($"Установлено соединение с клиентом {client.Address.ToString()}:{client.Port}.");
                                while (s.Connected)
                                {
                                    byte[] responsedata = new byte[MAXBUFFERSIZE];
                                    try
                                    {
                                        // Each read returns up to 256 bytes of whatever has
                                        // arrived, so one message can be split or merged across
                                        // DataReceived events. Read returns 0 when the client
                                        // closes, and exceptions such as a reset are turned into
                                        // an empty array.
                                        int receivedbytescount = _ns.Read(responsedata, 0, responsedata.Length);
                                        Array.Resize(ref responsedata, receivedbytescount);
                                    }
                                    catch
                                    {
                                        responsedata = new byte[0];
                                    }

                                    if (!IsStarted)
                                        break;
                                    // An empty chunk means the client is gone and ends the
                                    // session.
                                    if (responsedata.Length == 0)
                                        break;
                                    if (responsedata != null && responsedata.Length > 0)
                                    {
                                        CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs(NetworkDataReceivedEventArgs.DataTypeEnum.dtBUFFER, responsedata));
                                    }
                                }
                                Trace.WriteLine($"Соединение с клиентом {client.Address.ToString()}:{client.Port} разорвано.");
                                // Raised whenever a session ends, whether the client left or Stop
                                // was called.
                                ConnectionLostEvent?.Invoke(this, new EventArgs());
                                _ns.Close();
                                s.Dispose();
                            }
                            finally
                            {
                                // Cleared even after an exception, so Send returns false until the
                                // next client connects.
                                _ns = null;
                                if (ns != null)
                                    ns.Dispose();
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    // Errors are only traced, and the loop continues for as long as IsStarted is
                    // true.
                    Trace.WriteLine((e.InnerException ?? e).Message);
                }
            }
        }
        #endregion
    }
}
