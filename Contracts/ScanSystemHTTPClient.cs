/*
 * Sends HTTP GET requests to a remote host and raises the data-received event with the response
 * body, with HTML comment blocks cut out. Connect only pings the host, and IsConnected records the
 * ping result. SetActionParameters stores a request type and path. StartAction and StopAction each
 * send the stored request through ActionHandling and HttpGet while IsConnected is true. A response
 * with status OK and a non-empty body is delivered as a string. Other statuses and exceptions
 * raise the error event, except exception messages containing "section=responsestatusline".
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Contracts
{

    /// <summary>
    /// Сетевой клиент для протокола HTTP
    /// </summary>
    public class ScanSystemHTTPClient : AbstractNetworkClient
    {

        /// <summary>
        /// Milliseconds; used by the one- and two-argument constructors and whenever a timeout of 0
        /// is passed.
        /// </summary>
        const int DEFAULTWAITINGTIMEOUT = 3000;

        public enum HttpRequestTypeEnum
        {
            rtGET,
            rtPOST
        }

        /// <summary>
        /// Stored by SetActionParameters and read again on every start and stop: element 0 is the
        /// request type, element 1 the path appended to the base URL.
        /// </summary>
        object[] _requestparameters;

        /// <summary>
        /// The host, plus ":port" when the port is positive: port 8080 gives "host:8080", port 0
        /// gives just "host". It is private to this class and assigned only in the three-argument
        /// constructor.
        /// </summary>
        private string _connectionstring = "";

        public ScanSystemHTTPClient() : base()
        {
        }

        public ScanSystemHTTPClient(string remotehost) : this(remotehost, 0, DEFAULTWAITINGTIMEOUT)
        { }

        public ScanSystemHTTPClient(string remotehost, int remoteport) : this(remotehost, remoteport, DEFAULTWAITINGTIMEOUT)
        { }

        public ScanSystemHTTPClient(string remotehost, int remoteport, int timeout)
        {
            this.IsInitialized = true;
            this.Name = "HTTP client";
            this.RemoteHost = remotehost;
            this.RemotePort = remoteport;
            // Only 0 is replaced by the default; a negative value is stored as given, and HttpGet
            // applies no timeout for it.
            this.Timeout = timeout == 0 ? DEFAULTWAITINGTIMEOUT : timeout;
            this._connectionstring = _remotehost + (_remoteport > 0 ? ":" + _remoteport.ToString() : "");
        }

        public override bool Connect()
        {
            bool result = true;
            if (CanConnect)
            {
                this.IsConnecting = true;
                try
                {
                    // Reachability is checked by ICMP ping only; no HTTP request is sent and no
                    // socket is kept open.
                    result = this.Ping();
                    this.IsConnected = result;
                    if (result == false)
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения", this.Name));
                }
                catch (Exception ex)
                {
                    result = false;
                    this.IsConnected = result;
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения\n{1}", this.Name, ex.Message));
                }

                this.IsConnecting = false;
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Устройство недоступно для подключения", this.Name));
                result = false;
            }
            return result;
        }

        public override bool SetActionParameters(params object[] args)
        {
            bool result = true;
            // The array reference is stored without checks, so later changes to its elements by
            // the caller affect later requests.
            this._requestparameters = args;
            return result;
        }

        public override bool StartAction()
        {
            bool result = true;

            // The stored request is sent on every start while connected; StopAction does the same,
            // so a start followed by a stop sends it twice.
            base.StartAction();
            if (this.IsConnected)
                ActionHandling();
            return result;
        }

        public override bool StopAction()
        {
            bool result = true;

            base.StopAction();
            if (this.IsConnected)
                ActionHandling();
            return result;
        }

        public override bool Disconnect()
        {
            bool result = true;
            if (this.IsConnected)
            {
                // StopAction runs while IsConnected is still true, so the stored request is sent
                // once more before the flag is cleared.
                this.StopAction();
                this.IsConnected = false;
                this.IsConnecting = false;
            }
            return result;
        }

        public override void Dispose()
        {
            Disconnect();
            base.Dispose();
        }

        public bool Ping()
        {
            bool result = true;
            var pingsender = new Ping();
            try
            {
                // Uses the default ping timeout; any exception, such as a host name that cannot be
                // resolved, is caught below and counts as unreachable.
                PingReply reply = pingsender.Send(_remotehost);
                if (reply.Status != IPStatus.Success)
                    result = false;
            }
            catch { result = false; }
            finally { pingsender.Dispose(); }
            return result;
        }

        protected void ActionHandling()
        {
            string url = @"http://" + _connectionstring;
            if (_requestparameters == null)
                return;
            // A null array or one with fewer than two elements sends nothing; element 0 is unboxed
            // as the request type and element 1 is cast to the path.
            if (_requestparameters.Length < 2)
                return;
            HttpRequestTypeEnum rt = (HttpRequestTypeEnum)_requestparameters[0];
            string rq = (string)_requestparameters[1];
            if (rt == HttpRequestTypeEnum.rtGET)
            {
                url += rq;
                HttpGet(url);
            }
        }

        void HttpGet(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (_timeout > 0)
                request.Timeout = _timeout;
            try
            {
                // For many non-success status codes GetResponse throws, so those reach the catch
                // block rather than the else branch below.
                using var response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string answer = "";
                    using (var sr = new System.IO.StreamReader(response.GetResponseStream()))
                        answer = sr.ReadToEnd();
                    // An empty body raises no event; a non-empty body is passed through FilterSsi
                    // before delivery.
                    if (!string.IsNullOrEmpty(answer))
                        CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs() { DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtSTRING, Data = FilterSsi(answer) });
                }
                else
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка запроса.\n{1}", this.Name, response.StatusDescription));
            }
            catch (Exception ex)
            {
                string errorMessage = ex.Message;
                // The check is case-insensitive; a message containing that text raises no error
                // event, and every other message is reported.
                if (!errorMessage.ToLower().Contains("section=responsestatusline"))
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка передачи данных.\n{1}", this.Name, errorMessage));
            }
        }

        /// <summary>
        /// Removes SSI comment blocks from the answer
        /// </summary>
        string FilterSsi(string data)
        {
            // The loop finds the first "<!--", then the first "-->" after it, and cuts out
            // everything through the end marker. Traced on "a<!--x-->b<!--y": the first pass
            // removes "<!--x-->" and gives "ab<!--y". The second pass finds no closing marker and
            // stops, so an unclosed opener is kept.
            string s = data;
            string sBegin = @"<!--";
            string sEnd = @"-->";
            while (true)
            {
                int posBegin = s.IndexOf(sBegin);
                int posEnd = posBegin < 0 ? -1 : s.IndexOf(sEnd, posBegin + sBegin.Length);
                if (posBegin < 0 || posEnd < 0)
                    break;
                s = s.Substring(0, posBegin) + s.Substring(posEnd + sEnd.Length);
            }
            return s;
        }

    }
}
