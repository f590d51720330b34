/*
 * Backs a window that shows and edits the settings of one connected scanner and also remembers
 * where that window sits on screen. The host calls SetConfig and SetDevice first; the
 * window-loaded command then runs GetScannerParameters, which asks the device for its parameter
 * objects and, depending on ScannerType, copies them into one of nine editable model properties.
 * The save command runs SaveScannerParameters on the thread pool, which picks a per-type Save
 * method that rebuilds the library models, sends them with SetActionParameters, reloads, and
 * reports the result in a message box. The closing command copies the window geometry into
 * GlobalConfig and writes the whole config as XML. Loading and saving can run off the UI thread,
 * so every change to a bound property and every message box goes through the application
 * dispatcher.
 */
using _3iT1ScannerLib.Models;
using CX1S3Lib.Models;
using Contracts;
using Contracts.Commands;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ILSF13Lib.Models;
using LSD102ALib.Models;
using LSHS1Lib.Models;
using MahApps.Metro.Controls;
using ScanViewer.Models;
using Pavo2Lib.Model;
using SickLmc5xxLib.Model;
using SickLmc5xxLib.Models;

namespace ScanViewer.ViewModels;

/// <summary>
/// Every property setter raises PropertyChanged with its own name, even when the new value equals
/// the old one, so bindings always refresh on assignment.
/// </summary>
public class ScannerParametersViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills the name only when no argument is given, but the setters here pass
    /// nameof explicitly. The event fires on the calling thread, which is why background code wraps
    /// property assignments in Dispatcher.Invoke.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private CommandHandler? _windowCloseCommand;

    public CommandHandler WindowCloseCommand
    {
        get
        {
            // The ??= builds the command on first read and keeps it in the field, so every binding
            // receives the same instance. The other commands below follow the same pattern.
            return _windowCloseCommand ??= new CommandHandler(_ =>
            {
            }, null);
        }
    }

    private CommandHandler? _windowLoadedEvent;

    public CommandHandler WindowLoadedEvent
    {
        get
        {
            return _windowLoadedEvent ??= new CommandHandler(_ =>
            {
                // Loading runs on the thread that executes the command and is not wrapped in
                // Task.Run. If SetDevice has not been called, or the device is disconnected, the
                // call returns without changing anything.
                GetScannerParameters();
            }, null);
        }
    }

    private CommandHandler? _windowRenderedEvent;

    public CommandHandler WindowRenderedEvent
    {
        get
        {
            return _windowRenderedEvent ??= new CommandHandler(_ =>
            {
                
            }, null);
        }
    }

    private CommandHandler? _windowClosingEvent;

    public CommandHandler WindowClosingEvent
    {
        get
        {
            return _windowClosingEvent ??= new CommandHandler(_ =>
            {
                // Saves window geometry as the window closes. If SetConfig was never called,
                // StoreConfig returns and nothing is written.
                StoreConfig();
            }, null);
        }
    }
    
    private CommandHandler? _saveParametersCommand;

    public CommandHandler SaveParametersCommand
    {
        get
        {
            return _saveParametersCommand ??= new CommandHandler(_ =>
            {
                // The task is started and not awaited, so the command returns at once. From this
                // point SaveScannerParameters runs on a pool thread and must marshal its UI work
                // itself.
                Task.Run(SaveScannerParameters);
            }, null);
        }
    }

    private WindowState _windowState;
    /// <summary>
    /// StoreConfig reads this value to choose between saving only the maximized flag and saving the
    /// full position and size.
    /// </summary>
    public WindowState WindowState
    {
        get { return _windowState; }
        set
        {
            _windowState = value;
            OnPropertyChanged(nameof(WindowState));
        }
    }

    private int _left;
    public int Left
    {
        get { return _left; }
        set
        {
            _left = value;
            OnPropertyChanged(nameof(Left));
        }
    }

    private int _top;
    public int Top
    {
        get { return _top; }
        set
        {
            _top = value;
            OnPropertyChanged(nameof(Top));
        }
    }

    /// <summary>
    /// Used as the width whenever the stored FWidth is zero or negative, or the config says the
    /// window was maximized.
    /// </summary>
    private int _width = 500;

    public int Width
    {
        get { return _width; }
        set
        {
            _width = value;
            OnPropertyChanged(nameof(Width));
        }
    }

    /// <summary>
    /// Used as the height under the same conditions as the default width: a stored FHeight that is
    /// not positive, or a maximized state.
    /// </summary>
    private int _height = 300;

    public int Height
    {
        get { return _height; }
        set
        {
            _height = value;
            OnPropertyChanged(nameof(Height));
        }
    }

    /// <summary>
    /// Nine per-type models, one per scanner type. Loading fills only the one that matches
    /// _scannerType, and the rest stay null. A Save method returns false when its model is still
    /// null.
    /// </summary>
    private XTL302ParametersModel? _xTL302Parameters;
    public XTL302ParametersModel? XTL302Parameters
    {
        get => _xTL302Parameters;
        set
        {
            _xTL302Parameters = value;
            OnPropertyChanged(nameof(XTL302Parameters));
        }
    }

    private Pavo2ParametersModel? _pavo2Parameters;
    public Pavo2ParametersModel? Pavo2Parameters
    {
        get => _pavo2Parameters;
        set
        {
            _pavo2Parameters = value;
            OnPropertyChanged(nameof(Pavo2Parameters));
        }
    }

    private LSD102AParametersModel? _lsd102AParameters;
    public LSD102AParametersModel? LSD102AParameters
    {
        get => _lsd102AParameters;
        set
        {
            _lsd102AParameters = value;
            OnPropertyChanged(nameof(LSD102AParameters));
        }
    }

    private LSHS1ParametersModel? _lshs1Parameters;
    public LSHS1ParametersModel? LSHS1Parameters
    {
        get => _lshs1Parameters;
        set
        {
            _lshs1Parameters = value;
            OnPropertyChanged(nameof(LSHS1Parameters));
        }
    }

    private SickLMC5xxParametersModel? _sickLMC5xxParameters;
    public SickLMC5xxParametersModel? SickLMC5xxParameters
    {
        get => _sickLMC5xxParameters;
        set
        {
            _sickLMC5xxParameters = value;
            OnPropertyChanged(nameof(SickLMC5xxParameters));
        }
    }

    private GLParametersModel? _gLParameters;
    public GLParametersModel? GLParameters
    {
        get => _gLParameters;
        set
        {
            _gLParameters = value;
            OnPropertyChanged(nameof(GLParameters));
        }
    }

    private _3iParametersModel? __3iParameters;
    public _3iParametersModel? _3iParameters
    {
        get => __3iParameters;
        set
        {
            __3iParameters = value;
            OnPropertyChanged(nameof(_3iParameters));
        }
    }
    
    private ILSF13ParametersModel? _iLSF13Parameters;
    public ILSF13ParametersModel? ILSF13Parameters
    {
        get => _iLSF13Parameters;
        set
        {
            _iLSF13Parameters = value;
            OnPropertyChanged(nameof(ILSF13Parameters));
        }
    }
    
    private CX1S3ParametersModel? _cX1S3Parameters;
    public CX1S3ParametersModel? CX1S3Parameters
    {
        get => _cX1S3Parameters;
        set
        {
            _cX1S3Parameters = value;
            OnPropertyChanged(nameof(CX1S3Parameters));
        }
    }
    
    /// <summary>
    /// Fixed option lists exposed to the view. Nothing in this class checks the loaded or edited
    /// values against these lists.
    /// </summary>
    private double[] _pavo2Angles = new double[] { 0.08d, 0.16d, 0.32d };

    public double[] Pavo2Angles
    {
        get => _pavo2Angles;
        set
        {
            _pavo2Angles = value;
            OnPropertyChanged(nameof(Pavo2Angles));
        }
    }
    
    private ushort[] _lSD102ARotateSpeeds = new ushort[] { 50 };

    public ushort[] LSD102ARotateSpeeds
    {
        get => _lSD102ARotateSpeeds;
        set
        {
            _lSD102ARotateSpeeds = value;
            OnPropertyChanged(nameof(LSD102ARotateSpeeds));
        }
    }
    
    private double[] _lSD102AAngles = new double[] { 0.25 };

    public double[] LSD102AAngles
    {
        get => _lSD102AAngles;
        set
        {
            _lSD102AAngles = value;
            OnPropertyChanged(nameof(LSD102AAngles));
        }
    }
    
    private ushort[] _lSHS1RotateSpeeds = new ushort[] { 40, 80, 120 };

    public ushort[] LSHS1RotateSpeeds
    {
        get => _lSHS1RotateSpeeds;
        set
        {
            _lSHS1RotateSpeeds = value;
            OnPropertyChanged(nameof(LSHS1RotateSpeeds));
        }
    }
    
    /// <summary>
    /// Each entry has the shape "rate / resolution", the same text the SickLMC5xx branch of
    /// GetScannerParameters builds. Because of this, a loaded pair can equal an entry string
    /// exactly.
    /// </summary>
    private string[] _sickLMC5xxFreqAngles =
    [
        "25 / 0.1667",
        "25 / 0.25",
        "35 / 0.25",
        "35 / 0.5",
        "50 / 0.3333",
        "50 / 0.5",
        "75 / 0.5",
        "75 / 1",
        "100 / 0.0667",
        "100 / 1"
    ];

    public string[] SickLMC5xxFreqAngles
    {
        get => _sickLMC5xxFreqAngles;
        set
        {
            _sickLMC5xxFreqAngles = value;
            OnPropertyChanged(nameof(SickLMC5xxFreqAngles));
        }
    }

    /// <summary>
    /// These three strings are exactly the pairs the ILSF13 branch of GetScannerParameters produces
    /// for speeds 25, 50 and 100.
    /// </summary>
    private string[] _iLSF13FreqAngles =
    [
        "25 / 0.1",
        "50 / 0.125",
        "100 / 0.25",
    ];

    public string[] ILSF13FreqAngles
    {
        get => _iLSF13FreqAngles;
        set
        {
            _iLSF13FreqAngles = value;
            OnPropertyChanged(nameof(ILSF13FreqAngles));
        }
    }
    
    /// <summary>
    /// Speed choices for the CX1S3 form. The neighbouring lists (echo modes, LSHS1 speeds, LSD102A
    /// values) serve the same role for their types.
    /// </summary>
    private ushort[] _cX1S3RotateSpeeds = new ushort[] { 30, 60, 90, 120, 150 };

    public ushort[] CX1S3RotateSpeeds
    {
        get => _cX1S3RotateSpeeds;
        set
        {
            _cX1S3RotateSpeeds = value;
            OnPropertyChanged(nameof(CX1S3RotateSpeeds));
        }
    }
    
    private string[] _cX1S3EchoModes = new string[] { "First", "Second", "Both", "Second Priority" };

    public string[] CX1S3EchoModes
    {
        get => _cX1S3EchoModes;
        set
        {
            _cX1S3EchoModes = value;
            OnPropertyChanged(nameof(CX1S3EchoModes));
        }
    }
    
    private string _name = string.Empty;

    public string Name
    {
        get => _name;
        set
        {
            _name = value; 
            OnPropertyChanged(nameof(Name));
        }
    }

    private bool _isLoading;

    /// <summary>
    /// Set to true at the start of each load and save and back to false at the end. This happens
    /// even when the device call returns false, but not when a call throws.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }
    
    private ScannerType _scannerType;

    /// <summary>
    /// The load and save switches read the backing field _scannerType, which this setter also
    /// updates.
    /// </summary>
    public ScannerType ScannerType
    {
        get => _scannerType;
        set
        {
            _scannerType = value;
            OnPropertyChanged(nameof(ScannerType));
        }
    }

    /// <summary>
    /// Stays null until SetConfig is called. StoreConfig does nothing while it is null.
    /// </summary>
    private GlobalConfig? _config = null;

    /// <summary>
    /// Assigned by SetDevice. Both loading and saving return early while it is null or reports that
    /// it is not connected.
    /// </summary>
    private IClient? _device = null;

    public ScannerParametersViewModel() { }

    /// <summary>
    /// When the config says maximized, only WindowState is set; Left and Top stay 0 and the size
    /// keeps its defaults. Otherwise non-positive sizes are ignored: for example, FWidth 0 with
    /// FHeight 400 gives Width 500 and Height 400.
    /// </summary>
    public void SetConfig(GlobalConfig config)
    {
        _config = config;
        if (null != _config)
        {
            if (_config.ScannerParametersConfig.MaxStateForm)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                Left = _config.ScannerParametersConfig.FLeft;
                Top = _config.ScannerParametersConfig.FTop;

                if (_config.ScannerParametersConfig.FWidth > 0)
                    Width = _config.ScannerParametersConfig.FWidth;
                if (_config.ScannerParametersConfig.FHeight > 0)
                    Height = _config.ScannerParametersConfig.FHeight;
            }
        }
    }
    
    /// <summary>
    /// When the window is maximized, only the flag is written, so the last normal-state geometry
    /// already in the config is kept for the next session. The file is written in either case.
    /// </summary>
    private void StoreConfig()
    {
        if (_config == null)
            return;

        if (WindowState == WindowState.Maximized)
        {
            _config.ScannerParametersConfig.MaxStateForm = true;
        }
        else
        {
            _config.ScannerParametersConfig.MaxStateForm = false;

            _config.ScannerParametersConfig.FLeft = Left;
            _config.ScannerParametersConfig.FTop = Top;
            _config.ScannerParametersConfig.FWidth = Width;
            _config.ScannerParametersConfig.FHeight = Height;
        }

        using FileStream fs = new FileStream(GlobalConfig.ConfigFileName, FileMode.Create);
        // The FileStream above uses FileMode.Create, which creates the file or truncates it before
        // writing. The whole GlobalConfig, including its other sections, is written back as XML.
        // The using declaration closes the stream when the method ends.
        System.Xml.Serialization.XmlSerializer formatter = new System.Xml.Serialization.XmlSerializer(typeof(GlobalConfig));
        formatter.Serialize(fs, _config);
    }

    /// <summary>
    /// Must run before the window-loaded command fires, because the device and type stored here
    /// drive both switches. Name is copied from the device once and is not refreshed later.
    /// </summary>
    public void SetDevice(IClient device, ScannerType scannerType)
    {
        _device = device;
        
        ScannerType = scannerType;
        Name = _device.Name;
    }

    /// <summary>
    /// Reads parameters from the device and publishes a freshly built model for the current scanner
    /// type. It is also called after a successful save to show what the device now reports.
    /// </summary>
    private void GetScannerParameters()
    {
        if (_device == null || !_device.IsConnected)
            return;

        // Invoke blocks until the UI thread has run the delegate. When this method already runs on
        // the UI thread, the delegate runs inline.
        Application.Current.Dispatcher.Invoke(() =>
        {
            IsLoading = true;
        });
        
        object[] parameters = Array.Empty<object>();
        // The array starts empty and may be replaced by the device through ref. On a false return
        // the switch is skipped, so the models already shown stay unchanged.
        if (_device.GetActionParameters(ref parameters))
        {
            // Guards against the device setting the array to null, so the foreach loops below
            // always have something to iterate.
            parameters ??= Array.Empty<object>();

            // Each case builds a new model and matches the returned objects by runtime type.
            // Unmatched objects are ignored, and a later object of the same type overwrites an
            // earlier one. If nothing matches, a model with default values is published anyway.
            switch (_scannerType)
            {
                case ScannerType.XTL302:
                    // The XTL302 library types are written with full names here and in
                    // SaveXTL302Parameters.
                    XTL302ParametersModel deviceParameters = new XTL302ParametersModel();
                    foreach (object obj in parameters)
                    {
                        if (obj is XTL302Lib.Models.XTL302ScannerParametersModel scannerParameters)
                        {
                            deviceParameters.StartAngle = scannerParameters.StartAngle;
                            deviceParameters.EndAngle = scannerParameters.EndAngle;
                            deviceParameters.PointsPerDegree = scannerParameters.PointsPerDegree;
                            deviceParameters.RotateSpeed = scannerParameters.RotateSpeed;
                            deviceParameters.EnableIntensity = scannerParameters.EnableIntensity;
                        }
                        else if (obj is XTL302Lib.Models.XTL302NetworkParametersModel networkParameters)
                        {
                            deviceParameters.Ip = networkParameters.Ip;
                            deviceParameters.Mask = networkParameters.Mask;
                            deviceParameters.Gateway = networkParameters.Gateway;
                            deviceParameters.Port = networkParameters.Port;
                        }
                    }
                    // The assignment goes through the dispatcher so that PropertyChanged, and the
                    // binding update it triggers, run on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        XTL302Parameters = deviceParameters;
                    });
                    break;
                case ScannerType.Pavo2:
                    Pavo2ParametersModel pavo2deviceParameters = new Pavo2ParametersModel();
                    foreach (object obj in parameters)
                    {
                        if (obj is Pavo2ScannerParametersModel scannerParameters)
                        {
                            pavo2deviceParameters.RotateSpeed = scannerParameters.RotateSpeed;
                            pavo2deviceParameters.AngleResolution = scannerParameters.AngleResolution;
                            pavo2deviceParameters.StartAngle = scannerParameters.StartAngle;
                            pavo2deviceParameters.EndAngle = scannerParameters.EndAngle;
                            pavo2deviceParameters.IsOutdoor = scannerParameters.IsOutdoor;
                            pavo2deviceParameters.IsEcho = scannerParameters.IsEcho;
                            pavo2deviceParameters.IsIntensity = scannerParameters.IsIntensity;
                        }
                        else if (obj is Pavo2NetworkParametersModel networkParameters)
                        {
                            pavo2deviceParameters.Ip = networkParameters.Ip;
                            pavo2deviceParameters.Port = networkParameters.Port;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Pavo2Parameters = pavo2deviceParameters;
                    });
                    break;
                case ScannerType.LSD102A:
                    LSD102AParametersModel lsd102AParameters = new LSD102AParametersModel();
                    foreach (object obj in parameters)
                    {
                        // AngularResolution on the device model maps to AngleResolution on the
                        // view model. AngleCorrection is also copied in from the device.
                        if (obj is LSD102AScannerParametersModel scannerParameters)
                        {
                            lsd102AParameters.RotateSpeed = scannerParameters.RotateSpeed;
                            lsd102AParameters.AngleResolution = scannerParameters.AngularResolution;
                            lsd102AParameters.StartAngle = scannerParameters.StartAngle;
                            lsd102AParameters.EndAngle = scannerParameters.EndAngle;
                            lsd102AParameters.AngleCorrection = scannerParameters.AngleCorrection;
                        }
                        else if (obj is LSD102ANetworkParametersModel networkParameters)
                        {
                            lsd102AParameters.Ip = networkParameters.Ip;
                            lsd102AParameters.Port = networkParameters.Port;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LSD102AParameters = lsd102AParameters;
                    });
                    break;
                case ScannerType.LSHS1:
                    LSHS1ParametersModel lshs1Parameters = new LSHS1ParametersModel();
                    foreach (object obj in parameters)
                    {
                        // LSHS1 reports its network addresses, ports and MAC inside the scanner
                        // object itself, so only one object type is matched.
                        if (obj is LSHS1ScannerParametersModel scannerParameters)
                        {
                            lshs1Parameters.RemoteIp= scannerParameters.RemoteIP;
                            lshs1Parameters.LocalIp= scannerParameters.LocalIP;
                            lshs1Parameters.MsopPort= scannerParameters.PortMsop;
                            lshs1Parameters.DifopPort= scannerParameters.PortDifop;
                            lshs1Parameters.RotateSpeed = scannerParameters.RotateSpeed;
                            lshs1Parameters.MacAddress = scannerParameters.MacAddress;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LSHS1Parameters = lshs1Parameters;
                    });
                    break;
                case ScannerType.SickLMC5xx:
                    SickLMC5xxParametersModel sickLMC5xxParameters = new SickLMC5xxParametersModel();
                    foreach (object obj in parameters)
                    {
                        if (obj is SickLmc5xxScannerParametersModel scannerParameters)
                        {
                            // The resolution is formatted with the invariant culture so the
                            // decimal point is always ".". For example, rate 25 and resolution
                            // 0.25 give "25 / 0.25", an exact entry of SickLMC5xxFreqAngles even
                            // under a comma-decimal culture.
                            sickLMC5xxParameters.FrequencyAnglePair = $"{scannerParameters.RotateSpeed} / {scannerParameters.AngularResolution.ToString(CultureInfo.InvariantCulture)}";
                            sickLMC5xxParameters.StartAngle = scannerParameters.StartAngle;
                            sickLMC5xxParameters.StopAngle = scannerParameters.StopAngle;
                        }
                        else if (obj is SickLmc5xxNetworkParametersModel networkParameters)
                        {
                            sickLMC5xxParameters.Ip = networkParameters.Ip;
                            sickLMC5xxParameters.Port = networkParameters.Port;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SickLMC5xxParameters = sickLMC5xxParameters;
                    });
                    break;
                case ScannerType.GL:
                    // No device values are read for GL. A blank model is published whenever
                    // GetActionParameters succeeds.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        GLParameters = new GLParametersModel();
                    });
                    break;
                case ScannerType._3i:
                    // This local variable shadows the property of the same name, which is why the
                    // assignment below needs this. to reach the property.
                    _3iParametersModel _3iParameters = new _3iParametersModel();
                    foreach (object obj in parameters)
                    {
                        if (obj is _3iT1ScannerParametersModel scannerParameters)
                        {
                            // The device's FrameRate is shown in the model's RotateSpeed field,
                            // and Save3iParameters maps it back.
                            _3iParameters.RotateSpeed = scannerParameters.FrameRate;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this._3iParameters = _3iParameters;
                    });
                    break;
                case ScannerType.ILSF13:
                    ILSF13ParametersModel iLSF13Parameters = new ILSF13ParametersModel();
                    foreach (object obj in parameters)
                    {
                        if (obj is ILSF13ScannerParametersModel scannerParameters)
                        {
                            // The resolution is inferred from the speed alone: 100 gives "100 /
                            // 0.25", 50 gives "50 / 0.125" and 25 gives "25 / 0.1". Any other
                            // speed, such as 75, gives "75 / ", which matches no ILSF13FreqAngles
                            // entry.
                            iLSF13Parameters.FrequencyAnglePair = $"{scannerParameters.RotateSpeed} / {(
                                    scannerParameters.RotateSpeed == 100 ? "0.25" :
                                scannerParameters.RotateSpeed == 50 ? "0.125" :
                                scannerParameters.RotateSpeed == 25 ? "0.1" : "")}";
                            // Both angles are narrowed to short to fit the view model's fields.
                            iLSF13Parameters.StartAngle = (short)scannerParameters.StartAngle;
                            iLSF13Parameters.StopAngle = (short)scannerParameters.StopAngle;
                        }
                        else if (obj is ILSF13NetworkParametersModel networkParameters)
                        {
                            iLSF13Parameters.Ip = networkParameters.Ip;
                            iLSF13Parameters.Port = networkParameters.Port;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ILSF13Parameters = iLSF13Parameters;
                    });
                    break;
                case ScannerType.CX1S3:
                    CX1S3ParametersModel cx1S3Parameters = new CX1S3ParametersModel();
                    foreach (object obj in parameters)
                    {
                        if (obj is CX1S3ScannerParametersModel scannerParameters)
                        {
                            cx1S3Parameters.RemoteIp = scannerParameters.RemoteIP;
                            cx1S3Parameters.LocalIp = scannerParameters.LocalIP;
                            cx1S3Parameters.MsopPort = scannerParameters.PortMsop;
                            cx1S3Parameters.DifopPort = scannerParameters.PortDifop;
                            cx1S3Parameters.RotateSpeed = scannerParameters.RotateSpeed;
                            cx1S3Parameters.MacAddress = scannerParameters.MacAddress;
                            cx1S3Parameters.EchoMode = scannerParameters.EchoMode;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CX1S3Parameters = cx1S3Parameters;
                    });
                    break;
            }
        }
            
        // Reached whether or not GetActionParameters succeeded, so the loading state is always
        // cleared unless an exception escapes.
        Application.Current.Dispatcher.Invoke(() =>
        {
            IsLoading = false;
        });
    }

    /// <summary>
    /// Runs on a pool thread started by SaveParametersCommand. It writes the current model for the
    /// active scanner type, then reloads from the device or warns.
    /// </summary>
    private void SaveScannerParameters()
    {
        if (_device == null || !_device.IsConnected)
            return;

        Application.Current.Dispatcher.Invoke(() =>
        {
            IsLoading = true;
        });
        
        bool success = false;
        // GL has no case here, as does any unlisted type, so success stays false and the warning
        // box is shown.
        switch (_scannerType)
        {
            case ScannerType.XTL302:
                success = SaveXTL302Parameters();
                break;
            case ScannerType.Pavo2:
                success = SavePavo2Parameters();
                break;
            case ScannerType.LSD102A:
                success = SaveLSD102AParameters();
                break;
            case ScannerType.LSHS1:
                success = SaveLSHS1Parameters();
                break;
            case ScannerType.SickLMC5xx:
                success = SaveSickLmc5xxParameters();
                break;
            case ScannerType._3i:
                success = Save3iParameters();
                break;
            case ScannerType.ILSF13:
                success = SaveILSF13Parameters();
                break;
            case ScannerType.CX1S3:
                success = SaveCX1S3Parameters();
                break;
        }
        
        // The loading state is cleared before any dialog opens, so the view is not left busy while
        // a message box waits.
        Application.Current.Dispatcher.Invoke(() =>
        {
            IsLoading = false;
        });

        if (success)
        {
            // An LSD102A that flags RebootExpected gets a warning and an early return. No reload
            // happens and no success box is shown.
            if (_scannerType == ScannerType.LSD102A && _device is LSD102A d && d.RebootExpected)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show("Для применения настроек необходим перезапуск сканера.", "Результат",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                });
                return;
            }
            
            // Reloads on this pool thread, which sets IsLoading to true and back to false again.
            // The success box opens only after the reload has finished.
            GetScannerParameters();

            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show("Успешно сохранено.", "Результат",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
        else
        {
            // This warning covers a false result from SetActionParameters, a per-type model that
            // was never loaded, and the unlisted GL type.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show("Возможно, не все параметры удалось перезаписать.", "Предупреждение",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            });
        }
    }

    /// <summary>
    /// Splits the single XTL302 view model back into the library's scanner and network objects.
    /// Returns false if nothing was loaded for this type.
    /// </summary>
    private bool SaveXTL302Parameters()
    {
        if (_device == null || XTL302Parameters == null)
            return false;

        XTL302Lib.Models.XTL302ScannerParametersModel scannerParametersModel = new XTL302Lib.Models.XTL302ScannerParametersModel
        {
            StartAngle = XTL302Parameters.StartAngle,
            EndAngle = XTL302Parameters.EndAngle,
            PointsPerDegree = XTL302Parameters.PointsPerDegree,
            RotateSpeed = XTL302Parameters.RotateSpeed,
            EnableIntensity = XTL302Parameters.EnableIntensity,
        };
        
        XTL302Lib.Models.XTL302NetworkParametersModel networkParametersModel = new XTL302Lib.Models.XTL302NetworkParametersModel
        {
            Ip = XTL302Parameters.Ip,
            Mask = XTL302Parameters.Mask,
            Gateway = XTL302Parameters.Gateway,
            Port = XTL302Parameters.Port,
        };
        
        // Both objects go to the device in one call, and its bool result becomes the overall save
        // result.
        return _device.SetActionParameters(scannerParametersModel, networkParametersModel);
    }
    
    private bool SavePavo2Parameters()
    {
        if (_device == null || Pavo2Parameters == null)
            return false;
        
        // Copies the seven scanner fields that GetScannerParameters read for Pavo2 back into a
        // library object. The network object below carries Ip and Port.
        Pavo2ScannerParametersModel scannerParametersModel = new Pavo2ScannerParametersModel
        {
            RotateSpeed = Pavo2Parameters.RotateSpeed,
            AngleResolution = Pavo2Parameters.AngleResolution,
            StartAngle = Pavo2Parameters.StartAngle,
            EndAngle = Pavo2Parameters.EndAngle,
            IsOutdoor = Pavo2Parameters.IsOutdoor,
            IsEcho = Pavo2Parameters.IsEcho,
            IsIntensity = Pavo2Parameters.IsIntensity,
        };
        
        Pavo2NetworkParametersModel networkParametersModel = new Pavo2NetworkParametersModel
        {
            Ip = Pavo2Parameters.Ip,
            Port = Pavo2Parameters.Port,
        };
        
        return _device.SetActionParameters(scannerParametersModel, networkParametersModel);
    }
    
    private bool SaveLSD102AParameters()
    {
        if (_device == null || LSD102AParameters == null)
            return false;
        
        // Only speed, resolution and the two angles are placed in the scanner object sent to the
        // device.
        LSD102AScannerParametersModel scannerParametersModel = new LSD102AScannerParametersModel
        {
            RotateSpeed = LSD102AParameters.RotateSpeed,
            AngularResolution = LSD102AParameters.AngleResolution,
            StartAngle = LSD102AParameters.StartAngle,
            EndAngle = LSD102AParameters.EndAngle,
        };
        
        LSD102ANetworkParametersModel networkParametersModel = new LSD102ANetworkParametersModel
        {
            Ip = LSD102AParameters.Ip,
            Port = LSD102AParameters.Port,
        };
        
        return _device.SetActionParameters(scannerParametersModel, networkParametersModel);
    }
    
    private bool SaveLSHS1Parameters()
    {
        if (_device == null || LSHS1Parameters == null)
            return false;
        
        // Like the loading branch, only one object is built. Addresses, ports and MAC travel
        // inside the scanner model.
        LSHS1ScannerParametersModel scannerParametersModel = new LSHS1ScannerParametersModel();
        scannerParametersModel.RemoteIP = LSHS1Parameters.RemoteIp;
        scannerParametersModel.LocalIP = LSHS1Parameters.LocalIp;
        scannerParametersModel.PortMsop = LSHS1Parameters.MsopPort;
        scannerParametersModel.PortDifop = LSHS1Parameters.DifopPort;
        scannerParametersModel.RotateSpeed = LSHS1Parameters.RotateSpeed;
        scannerParametersModel.MacAddress = LSHS1Parameters.MacAddress;
        // Rotation and packet sending are always requested on save; the form has no field for them.
        scannerParametersModel.IsRotate = true;
        scannerParametersModel.IsDevicePacketSent = true;
        
        return _device.SetActionParameters(scannerParametersModel);
    }

    private bool SaveSickLmc5xxParameters()
    {
        if (_device == null || SickLMC5xxParameters == null)
            return false;
        
        // Reads RotateSpeed and AngleResolution from the view model, not the FrequencyAnglePair
        // string that loading fills. How the two relate is defined in SickLMC5xxParametersModel.
        SickLmc5xxScannerParametersModel scannerParametersModel = new SickLmc5xxScannerParametersModel
        {
            RotateSpeed = SickLMC5xxParameters.RotateSpeed,
            AngularResolution = SickLMC5xxParameters.AngleResolution,
            StartAngle = SickLMC5xxParameters.StartAngle,
            StopAngle = SickLMC5xxParameters.StopAngle,
        };
        
        SickLmc5xxNetworkParametersModel networkParametersModel = new SickLmc5xxNetworkParametersModel
        {
            Ip = SickLMC5xxParameters.Ip,
            Port = SickLMC5xxParameters.Port,
        };
        
        return _device.SetActionParameters(scannerParametersModel, networkParametersModel);
    }
    
    private bool Save3iParameters()
    {
        if (_device == null || _3iParameters == null)
            return false;
        
        // Reverses the load mapping: the model's RotateSpeed becomes the device's FrameRate.
        _3iT1ScannerParametersModel scannerParametersModel = new _3iT1ScannerParametersModel
        {
            FrameRate = _3iParameters.RotateSpeed,
        };
        
        return _device.SetActionParameters(scannerParametersModel);
    }
    
    private bool SaveILSF13Parameters()
    {
        if (_device == null || ILSF13Parameters == null)
            return false;

        // Only speed and the two angles are sent. Resolution is not a separate field here,
        // matching the load side, where it was derived from speed.
        ILSF13ScannerParametersModel scannerParametersModel = new ILSF13ScannerParametersModel
        {
            RotateSpeed = ILSF13Parameters.RotateSpeed,
            StartAngle = ILSF13Parameters.StartAngle,
            StopAngle = ILSF13Parameters.StopAngle,
        };
        
        ILSF13NetworkParametersModel networkParametersModel = new ILSF13NetworkParametersModel
        {
            Ip = ILSF13Parameters.Ip,
            Port = ILSF13Parameters.Port,
        };
        
        return _device.SetActionParameters(scannerParametersModel, networkParametersModel);
    }
    
    private bool SaveCX1S3Parameters()
    {
        if (_device == null || CX1S3Parameters == null)
            return false;
        
        // Built like the LSHS1 save, with IsRotate forced to true and EchoMode copied from the
        // form. IsDevicePacketSent is not assigned in this method.
        CX1S3ScannerParametersModel scannerParametersModel = new CX1S3ScannerParametersModel();
        scannerParametersModel.RemoteIP = CX1S3Parameters.RemoteIp;
        scannerParametersModel.LocalIP = CX1S3Parameters.LocalIp;
        scannerParametersModel.PortMsop = CX1S3Parameters.MsopPort;
        scannerParametersModel.PortDifop = CX1S3Parameters.DifopPort;
        scannerParametersModel.RotateSpeed = CX1S3Parameters.RotateSpeed;
        scannerParametersModel.MacAddress = CX1S3Parameters.MacAddress;
        scannerParametersModel.IsRotate = true;
        scannerParametersModel.EchoMode = CX1S3Parameters.EchoMode;
        
        return _device.SetActionParameters(scannerParametersModel);
    }
}
