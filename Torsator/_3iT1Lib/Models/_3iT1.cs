/*
 * Fits a Device to the AbstractNetworkClient lifecycle: Connect opens the session, StartAction
 * starts streaming and a reading loop, StopAction ends both, and Disconnect closes the session.
 * CatchFrame reads assembled frames and picks the angle between rays from the ray count. It hands
 * each frame to a thread-pool task, which turns it into spherical points through HandleFrame and
 * raises the data event. GetActionParameters and SetActionParameters read and change the scan
 * frequency, opening a temporary session when none is open. Most failures come back as the error
 * event or a false return.
 */
using Contracts;
using static Contracts.Tools.MathTools;
using Torsator.Ldcp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace _3iT1Lib.Models
{
    /// <summary>
    /// Настройки лидара
    /// </summary>
    public class _3iT1ParametersModel
    {
        /// <summary>
        /// Частота вращения лидара
        /// </summary>
        public ushort FrameRate { get; set; } = 10;
    }

    /// <summary>
    /// Кадр данных
    /// </summary>
    public class _3iT1FrameModel
    {
        /// <summary>
        /// Отметка времени
        /// </summary>
        public UInt32 Timestamp { get; set; }
        /// <summary>
        /// Облако точек
        /// </summary>
        public List<SphericPointModel<float>> Points { get; set; }

        public _3iT1FrameModel()
        {
            Points = new List<SphericPointModel<float>>();
        }
    }

    /// <summary>
    /// Сканирующий лидар 3Di ТiM1
    /// </summary>
    public class _3iT1 : AbstractNetworkClient
    {
        /// <summary>
        /// Устройство
        /// </summary>
        private Device _device;
        /// <summary>
        /// Настройки
        /// </summary>
        private _3iT1ParametersModel _deviceParameters;
        /// <summary>
        /// Обработчик входящих данных
        /// </summary>
        private Task _pollingHandler;

        /// <summary>
        /// IPAddress.Parse throws for a malformed address. The Device is only built here, and no
        /// connection is made until Connect.
        /// </summary>
        public _3iT1(string address, ushort port)
        {
            Name = "3iT1";
            RemoteHost = address;
            RemotePort = port;
            Torsator.Ldcp.Location myLocation = new Torsator.Ldcp.NetworkLocation(System.Net.IPAddress.Parse(address), port);
            _device = new Device(myLocation);
        }
        /// <summary>
        /// Reads the frequency into a new _3iT1ParametersModel placed in args. On success, a
        /// session opened only for this call is closed again, and any failure returns false.
        /// </summary>
        public override bool GetActionParameters(ref object[] args)
        {
            bool result = _device != null;
            if (result)
            {
                bool isOpen = _device.Opened;
                try
                {
                    if (!isOpen)
                    {
                        _device.Open();
                    }
                    args = new object[]
                    {
                        new _3iT1ParametersModel()
                        {
                            FrameRate = (ushort)_device.GetScanFrequency()
                        }
                    };
                    if (!isOpen)
                    {
                        _device.Close();
                    }
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// The base class must accept the arguments first. Then each _3iT1ParametersModel among
        /// them is stored and applied in turn, and arguments of other types are ignored.
        /// </summary>
        public override bool SetActionParameters(params object[] args)
        {
            bool result = _device != null;

            if (result)
            {
                result = base.SetActionParameters(args);
            }
            if (result)
            {
                foreach (object arg in args)
                {
                    _3iT1ParametersModel newsettings = arg as _3iT1ParametersModel;
                    if (newsettings != null)
                    {
                        _deviceParameters = newsettings;

                        bool isOpen = _device.Opened;
                        try
                        {
                            if (!isOpen)
                            {
                                _device.Open();
                            }
                            // Only a changed frequency is written, persisted and followed by a
                            // reboot, after which the session is closed whether or not it was open
                            // before.
                            if (_device.GetScanFrequency() != newsettings.FrameRate)
                            {
                                _device.SetScanFrequency(newsettings.FrameRate);
                                _device.PersistSettings();
                                _device.Reboot();
                                _device.Close();
                            }
                            else
                            {
                                if (!isOpen)
                                {
                                    _device.Close();
                                }

                            }
                        }
                        catch { result = false; }
                        finally
                        {
                            // A session the caller had open is reopened here if the reboot path or
                            // a failure closed it, while one opened just for this call stays
                            // closed.
                            if(isOpen && !_device.Opened)
                            {
                                _device.Open();
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true at once when already connected. A failed Open is reported through the error
        /// event and leaves IsConnected unset.
        /// </summary>
        public override bool Connect()
        {
            bool result = true;
            if (_isconnected)
            {
                return result;
            }
            if (result)
            {
                try
                {
                    _device.Open();
                }
                catch (Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs()
                    {
                        ErrorText = $"Ошибка открытия устройства {Name}: {ex.Message}"
                    });
                    result = false;
                }
            }
            if (result)
            {
                IsConnected = true;
            }
            return result;
        }
        /// <summary>
        /// Needs a prior Connect and an open session. On success it sends scan/startStreaming and
        /// starts a single CatchFrame loop.
        /// </summary>
        public override bool StartAction()
        {
            bool result = true;
            if (_isstarted)
            {
                return result;
            }
            if (_isconnected)
            {
                if (result)
                {
                    if (_device != null && _device.Opened)
                    {
                        try
                        {
                            _device.StartStreaming();
                        }
                        catch (Exception ex)
                        {
                            CallErrorRaisedEvent(this, new ErrorRaisedEventArgs()
                            {
                                ErrorText = $"Ошибка запуска захвата {Name}: {ex.Message}"
                            });
                            result = false;
                        }
                    }
                    else
                    {
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs()
                        {
                            ErrorText = $"Ошибка запуска захвата {Name}."
                        });
                        result = false;
                    }
                }
                if (result)
                {
                    // This is set before the polling task starts, because CatchFrame runs only
                    // while _isstarted is true.
                    IsStarted = true;
                }
                // The null check keeps a second reading loop from being created alongside one
                // StopAction has not yet cleared.
                if (result && _pollingHandler == null)
                {
                    _pollingHandler = new Task(() =>
                    {
                        CatchFrame();
                    });
                    _pollingHandler.Start();
                }
            }
            else
            {
                CallErrorRaisedEvent(this, new ErrorRaisedEventArgs()
                {
                    ErrorText = $"Ошибка запуска захвата {Name}: устройство не открыто."
                });
                result = false;
            }
            return result;
        }
        public override bool StopAction()
        {
            bool result = true;
            if (!_isstarted)
            {
                return result;
            }
            // The started state is cleared before the wait so that the CatchFrame loop can end.
            // The wait lasts until the current ReadScanFrame returns or one of its block polls
            // times out.
            IsStarted = false;
            if (_pollingHandler != null)
            {
                _pollingHandler.Wait();
                _pollingHandler = null;
            }
            if (_device != null)
            {
                if (_device.Opened)
                {
                    try
                    {
                        // Streaming is stopped only after the loop has finished, so no read is
                        // still running.
                        _device.StopStreaming();
                    }
                    catch (Exception ex)
                    {
                        CallErrorRaisedEvent(this, new ErrorRaisedEventArgs()
                        {
                            ErrorText = $"Ошибка остановки захвата {Name}: {ex.Message}"
                        });
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Closes the session if it is open, without sending scan/stopStreaming and without
        /// stopping the polling task.
        /// </summary>
        public override bool Disconnect()
        {
            bool result = true;
            if (!_isconnected)
            {
                return result;
            }
            if (_device != null)
            {
                if (_device.Opened)
                {
                    _device.Close();

                }
            }
            IsConnected = false;
            return result;
        }
        /// <summary>
        /// After disposal _device is null, so GetActionParameters and SetActionParameters then
        /// return false.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _device = null;
        }

        /// <summary>
        /// Захват кадров
        /// </summary>
        private void CatchFrame()
        {
            // Each pass reads one complete frame of eight blocks. A TimeoutException from a
            // stalled stream, or any other error, is reported, and the loop tries again while
            // started.
            while (_isstarted)
            {
                try
                {
                    ScanFrame rawFrame = _device.ReadScanFrame();
                    float angleStep = 0;
                    // The angle between rays follows from the ray count: 2304 gives 0.12, 1536
                    // gives 0.18, 1152 gives 0.23 and 768 gives 0.35. Any other count leaves 0.
                    switch(rawFrame.Layers[0].Ranges.Count)
                    {
                        case 2304:
                            angleStep = 0.12f;
                            break;
                        case 1536:
                            angleStep = 0.18f;
                            break;
                        case 1152:
                            angleStep = 0.23f;
                            break;
                        case 768:
                            angleStep = 0.35f;
                            break;
                    }
                    // Frames with an unlisted ray count are dropped without any error being
                    // raised.
                    if(Math.Round(angleStep, 2) > 0)
                    {
                        // Conversion runs on the thread pool so the next read can start at once.
                        // rawFrame and angleStep are declared inside each pass, so every task
                        // keeps its own values, but data events can overlap or arrive out of frame
                        // order.
                        Task.Run(() =>
                        {
                            _3iT1FrameModel frame = HandleFrame(rawFrame, angleStep);
                            CallDataReceivedEvent(this, new NetworkDataReceivedEventArgs()
                            {
                                DataType = NetworkDataReceivedEventArgs.DataTypeEnum.dtANY,
                                Data = frame
                            });
                        });
                    }
                }
                catch(Exception ex)
                {
                    CallErrorRaisedEvent(this, new ErrorRaisedEventArgs()
                    {
                        ErrorText = $"{Name}: Ошибка обработки кадра: {ex.Message}"
                    });
                }
            }
        }
        /// <summary>
        /// Обработка кадра
        /// </summary>
        /// <param name="frame">Кадр</param>
        /// <param name="angleStep">Угол между лучами</param>
        /// <returns></returns>
        private _3iT1FrameModel HandleFrame(ScanFrame frame, float angleStep)
        {
            _3iT1FrameModel result = new _3iT1FrameModel();
            
            // Ranges and Intensities are read with the same index, so Intensities must hold at
            // least as many entries as Ranges.
            int rayCount = frame.Layers[0].Ranges.Count;
            // The offset centres the rays on 90. With 768 rays at 0.35, offset = 767 × 0.35 / 2 =
            // 134.225, so ray 0 lies at -44.225 and ray 767 at 224.225.
            float angleOffset = (rayCount - 1) * angleStep / 2;
            // The frame timestamp is the one taken from block 0.
            result.Timestamp = frame.Timestamp;

            result.Points = new List<SphericPointModel<float>>();
            for (int step = 0; step < rayCount; step++)
            {
                float range = frame.Layers[0].Ranges[step];
                // Ranges are whole numbers, so this skips exactly the rays with a zero range, and
                // those add no point.
                if (Math.Round(range, 3) != 0)
                {
                    float angle = step * angleStep + 90 - angleOffset;
                    // Raw ranges are scaled by 0.2, so a raw value of 1000 becomes a radius of
                    // 200.
                    range = range * .2f;

                    // Intensities were read from single bytes in ReadScanBlock, so the byte cast
                    // leaves them unchanged.
                    result.Points.Add(new SphericPointModel<float>(){ Radius = range, Angle = angle, Intensity = (byte)frame.Layers[0].Intensities[step]});
                }
            }
            
            return result;
        }
    }
}
