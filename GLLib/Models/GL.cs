/*
 * Wraps a LadarPoller as an IClient for one host and port. The constructor stores the address and
 * timeout, and Connect only sets a flag. StartAction builds a poller for that address and runs it
 * on a thread-pool task. Frames reach FrameHandler; those of type 110 are parsed by
 * HandleLadarData into a GLScannerFrameModel holding both polar raw points and Cartesian points,
 * and a clone of it goes out through DataReceived. StopAction and Disconnect tear the poller down,
 * guarded by IsStarted and IsConnected, and every state setter raises PropertyChanged for
 * bindings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Contracts;
using static Contracts.Events;
using Contracts.Models;
using Contracts.Tools;
using static Contracts.Tools.MathTools;
using GLLib.Models;
using Ladar2d;

namespace GLLib.Models
{
    public class GL : IClient
    {
        #region Поля и свойства. Реализация INotifyPropertyChanged

        #region Поля

        /// <summary>
        /// Used when the constructor gets a timeout of 0: GL(host, port) gives Timeout 5000, while
        /// GL(host, port, 2000) keeps 2000.
        /// </summary>
        private const ushort DefaultTimeout = 5000;
        private object _locker = new object();
        private string _name = "GL";
        protected string _remotehost;

        protected int _remoteport;

        protected int _timeout;
        /// <summary>
        /// Taken from the first frame parsed after each StartAction, which _isInitialFrame marks,
        /// so frame timestamps count seconds from that frame.
        /// </summary>
        private DateTime _startTime;
        private bool _isInitialFrame;
        /// <summary>
        /// Created anew by every StartAction and disposed by StopAction; it stays null until the
        /// first start.
        /// </summary>
        private LadarPoller _poller;
        protected bool _isinitialized;
        protected bool _isconnected;
        protected bool _isstarted;

        #endregion

        #region Реализация INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so setters call this
        /// without arguments.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Свойства

        public string RemoteHost

        {
            get => _remotehost;
            protected set
            {
                _remotehost = value;
                OnPropertyChanged(); // NOTE: Обратите внимание на то, что здесь не указывается имя свойства
            }
        }

        public int RemotePort
        {
            get => _remoteport;
            protected set
            {
                _remoteport = value;
                OnPropertyChanged();
            }
        }

        public int Timeout

        {
            get => _timeout;
            protected set
            {
                _timeout = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// IsInitialized is set at once; no network work happens here or in Connect.
        /// </summary>
        public GL(string remotehost, int remoteport, ushort timeout = 0)
        {
            RemoteHost = remotehost;
            RemotePort = remoteport;
            Timeout = timeout == 0 ? DefaultTimeout : timeout;
            IsInitialized = true;
        }

        
        /// <summary>
        /// Name is the {0} prefix of the error messages raised from StartAction.
        /// </summary>
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        public bool IsInitialized 

        {
            get => _isinitialized;
            protected set
            {
                _isinitialized = value;
                OnPropertyChanged(); // NOTE: Обратите внимание на то, что здесь не указывается имя свойства
            }
        }

        public bool IsConnected 
        {
            get => _isconnected;
            protected set
            {
                _isconnected = value;
                OnPropertyChanged();
                // Setting IsConnected or IsStarted also raises a change for the name CanConnect,
                // so anything bound to that name is read again after each change of state.
                OnPropertyChanged("CanConnect");
            }
        }

        public bool IsStarted

        {
            get => _isstarted;
            protected set
            {
                _isstarted = value;
                OnPropertyChanged();
                OnPropertyChanged("CanConnect");
            }
        }
        public event ErrorRaisedEventHandler ErrorRaised;
        public event DataReceivedEventHandler DataReceived;


        /// <summary>
        /// Always succeeds and hands back an empty array.
        /// </summary>
        public bool GetActionParameters(ref object[] parameters)
        {
            var res = true;
            parameters = new object[] {};
            return res;
        }

        /// <summary>
        /// Ignores its arguments and always returns true.
        /// </summary>
        public bool SetActionParameters(params object[] args)

        {
            return true;
        }
       
        /// <summary>
        /// Only raises the IsConnected flag; the address is first handed to a poller in
        /// StartAction.
        /// </summary>
        public bool Connect()
        {
            var res = true;
            IsConnected = true;
            return res;
        }

        /// <summary>
        /// The result is always true, so the error branch below is never reached; ErrorRaised comes
        /// only from the poller task, when the poller ends on an error.
        /// </summary>
        public unsafe bool StartAction()
        {
            var res = true;
            if(res)
            {
                // Reset so that the first frame parsed in this capture restarts the timestamp
                // clock at zero.
                _isInitialFrame = true;
                IsStarted = res;
                _poller = new LadarPoller();
                // The port is narrowed to ushort; FrameHandler is registered for frames and
                // StatusHandler for connection status changes.
                _poller.AddLadar(_remotehost, (ushort)_remoteport, FrameHandler, StatusHandler);
                // Run executes on a thread-pool task, so StartAction returns without waiting for
                // any frame or for the poller to end.
                Task.Run(() =>
                {
                    try
                    {
                        _poller.Run();
                    }
                    catch (Exception ex)
                    {
                        // The poller has ended on the error: the capture is stopped and the error
                        // reported.
                        StopAction();
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка получения данных кадра: {1}.", Name, ex.GetBaseException().Message));
                    }
                    
                });
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs("{0}: Ошибка запуска захвата.", Name));
            }
            return res;
        }

        public bool StopAction()
        {
            var res = true;
            // Returning early when not started makes repeated calls do nothing, including calls
            // from Disconnect after the poller task has already stopped the capture.
            if (!_isstarted)
                return res;
            // The poller is stopped before its ladars are cleared and it is disposed; IsStarted is
            // cleared last.
            _poller.Stop();
            _poller.ClearAllLadar();
            _poller.Dispose();
            IsStarted = false;
            return res;
        }

        public bool Disconnect()
        {
            var res = true;
            // Only a connected client is stopped here; Dispose goes through this method, so it
            // stops a capture only while IsConnected is true.
            if(_isconnected)
            {
                StopAction();
                IsConnected = false;
            }
            return res;
        }

        public void Dispose()
        {
            Disconnect();
        }

        #region Private

        private void CallDataReceivedEvent(object sender, NetworkDataReceivedEventArgs e)
        {
            DataReceived?.Invoke(sender, e);
        }

        private void CallErrorRaisedEvent(object sender, ErrorRaisedEventArgs e)
        {
            ErrorRaised?.Invoke(sender, e);
        }

        #endregion

        /// <summary>
        /// Only traces the new status; oldStatus is unused and no event is raised.
        /// </summary>
        private void StatusHandler(Ladar ladar, LadarConnStatus oldStatus, LadarConnStatus status)
        {
            System.Diagnostics.Trace.WriteLine(status.ToString());
        }

        unsafe private void FrameHandler(Ladar ladar, byte* frame, int frameLength)
        {
            // The frame type is the 16-bit value at byte offset 2, read in the machine's byte
            // order; only type 110 leads to processing, and every other type, listed or not, is
            // dropped.
            UInt16 type = *((UInt16*)(frame + 2));
            switch(type)
            {
                case 110:
                    HandleLadarData(ladar,frame, frameLength);
                    break;
                case 7105:
                    // Серийный номер
                    break;
                case 7106:
                    // Версия ПО
                    break;
                case 7107:
                    // Модель
                    break;
                case 7108:
                    // Производитель
                    break;
                case 7109:
                    // версия аппаратной части
                    break;
                case 7110:
                    // Текущие состояния
                    break;
            }
        }

        unsafe private void HandleLadarData(Ladar ladar, byte* frameData, int frameLength)
        {
            LadarData110 data;
            // A result of zero or less drops the frame without any event.
            var irc = ladar.Parse110(out data, frameData, frameLength);
            
            if (irc > 0)
            {
                
                var t = DateTime.Now;

                if (_isInitialFrame)
                {
                    _startTime = t;
                    _isInitialFrame = false;
                }
                GLScannerFrameModel msg = new GLScannerFrameModel();
                // Timestamp is seconds since the first parsed frame: that frame gets 0, and one
                // parsed 0.25 s later gets 0.25.
                msg.LaserScanerFrame = new LaserScannerFrameModel
                {
                    Timestamp = (t - _startTime).TotalSeconds
                };

                msg.RawPoints.Clear();

                // Math.Min limits the loop to the first wave, matching the single line made by the
                // GLScannerFrameModel constructor; with no waves the frame yields no points.
                for (int wave = 0;wave < Math.Min(data.wave_data.Length,1) ;wave++ )
                {
                    // angle starts at angle_min and grows by angle_increment per range, so range i
                    // lies at angle_min + i * angle_increment radians.
                    var angle = data.angle_min;
                    var step = data.angle_increment;
                    for (int i = 0; i < data.wave_data[wave].ranges.Length; i++)
                    {
                        // Each range is multiplied by 100 and the angle turned from radians to
                        // degrees: range 1.5 at angle π/2 gives Distance 150 and Azimuth 90.
                        var distance = data.wave_data[wave].ranges[i]*100;
                        var azimuth = (float)(angle * 180 / Math.PI);

                        // When intensities is shorter than ranges, the remaining points get 255.
                        float intens = 255f;
                        if (i < data.wave_data[wave].intensities.Length)
                        {
                            intens = data.wave_data[wave].intensities[i];
                        }
                        msg.RawPoints.Add(new RawPointModel
                        {
                            Azimuth = azimuth,
                            Distance = distance,
                            Intensity = intens
                        });
                        // The same point in Cartesian form, from the scaled distance and the angle
                        // in radians: distance 150 at angle 0 gives X 150 and Y 0.
                        msg.LaserScanerFrame.Lines[wave].Add(new Point3D<double>
                        {
                            X = distance * Math.Cos(angle),
                            Y = distance * Math.Sin(angle),
                            Z = 0,
                            Intensity = (byte) intens
                        });
                        angle += step;
                    }
                }

                // A frame with no ranges raises nothing; subscribers get the object returned by
                // Clone rather than msg itself.
                if(msg.RawPoints.Any()) {

                    var dataObj = msg.Clone();
                    CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs(NetworkDataReceivedEventArgs.DataTypeEnum.dtANY, dataObj));
                }
                
            }
        }
       
    }
}
