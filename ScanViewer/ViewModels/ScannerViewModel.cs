using Contracts;
using Contracts.Commands;
using Contracts.Controls.Tool3D.ViewModels;
using static Contracts.Events;
using Contracts.Models;
using Contracts.Tools;
using static Contracts.Tools.MathTools;
using FontAwesome6;
using GLLib.Models;
using LSD102ALib.Models;
using LSHS1Lib.Models;
using NLog;
using Pavo2Lib.Model;
using ScanViewer.Models;
using ScanViewer.Views;
using SickLmc5xxLib.Models;
using SyreRix.FormatProcessor.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

namespace ScanViewer.ViewModels
{
    public class ScannerViewModel : INotifyPropertyChanged
    {
        #region Private properties

        private CommandHandler _windowCloseCommand;
        private CommandHandler _windowClosingEvent;
        private CommandHandler _windowLoadedEvent;
        private CommandHandler _windowRenderedEvent;
        private CommandHandler _expandViewCommand;
        private CommandHandler _connectDisconnectCommand;
        private CommandHandler _startStopCaptureCommand;
        private CommandHandler _scannerParametersDialogCommand;
        private CommandHandler _switchViewModeCommand;
        private CommandHandler _startStopRecordCommand;
        private CommandHandler _clear3DCommand;

        /// <summary>
        /// Состояние окна
        /// </summary>
        private WindowState _windowState;

        /// <summary>
        /// Позиция окна слева
        /// </summary>
        private int _left;

        /// <summary>
        /// Позиция окна сверху
        /// </summary>
        private int _top;

        /// <summary>
        /// Gets or sets контекст данных
        /// </summary>
        private ScannerViewModel _dataContext;

        /// <summary>
        /// Расширенный вид 2D сцены
        /// </summary>
        private Scene3DViewModel _expandedScene2D;

        /// <summary>
        /// Расширенный вид 3D сцены
        /// </summary>
        private Scene3DViewModel _expandedScene3D;

        /// <summary>
        /// Вид 2D сцены
        /// </summary>
        private Scene3DViewModel _scene2D;

        /// <summary>
        /// Признак загрузки
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Режим отрисовки
        /// </summary>
        private ViewMode _mode;

        /// <summary>
        /// Тип сканера
        /// </summary>
        private ScannerType _scannerType;

        /// <summary>
        /// Признак подключения
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Признак запуска
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// Признак проведенной настройки
        /// </summary>
        private bool _isConfigured;

        /// <summary>
        /// Признак готовности записи
        /// </summary>
        private bool _isRecordable; 

        /// <summary>
        /// Признак отображения интенсивности
        /// </summary>
        private bool _showIntensity;

        /// <summary>
        /// Максимальное количество групп интенсивности
        /// </summary>
        private byte _groupIntensityNumber;

        /// <summary>
        /// Признак записи
        /// </summary>
        private bool _isRecord;

        /// <summary>
        /// Настройки сканера
        /// </summary>
        private ScannerSettingsModel _scannerSettings;

        /// <summary>
        /// Настройки захвата
        /// </summary>
        private CaptureSettingsModel _captureSettings;

        /// <summary>
        /// Клиент
        /// </summary>
        private IClient _device;

        /// <summary>
        /// Прошлый индекс 3D
        /// </summary>
        private int _last3DIndex;

        /// <summary>
        /// Смещение высоты между кадрами
        /// </summary>
        private double _zOffset;

        /// <summary>
        /// Конфигурация
        /// </summary>
        private GlobalConfig _config;

        /// <summary>
        /// Ширина окна
        /// </summary>
        private int _width = 500;

        /// <summary>
        /// Высота окна
        /// </summary>
        private int _height = 300;

        /// <summary>
        /// Имя
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// Цвет иконки настроек сканера
        /// </summary>
        private System.Windows.Media.Brush _scannerSettingsIconColor = System.Windows.Media.Brushes.Gainsboro;

        /// <summary>
        /// Иконка подключения/отключения
        /// </summary>
        private EFontAwesomeIcon _connectDisconnectIcon = EFontAwesomeIcon.Solid_Plug;

        /// <summary>
        /// Цвет иконки подключения/отключения
        /// </summary>
        private System.Windows.Media.Brush _connectDisconnectIconColor = System.Windows.Media.Brushes.Green;

        /// <summary>
        /// Иконка запуска/остановки
        /// </summary>
        private EFontAwesomeIcon _startStopIcon = EFontAwesomeIcon.Solid_Play;

        /// <summary>
        /// Цвет иконки запуска/остановки
        /// </summary>
        private System.Windows.Media.Brush _startStopIconColor = System.Windows.Media.Brushes.Gainsboro;

        /// <summary>
        /// Иконка записи/остановки
        /// </summary>
        private EFontAwesomeIcon _startStopRecordIcon = EFontAwesomeIcon.Solid_Circle;

        /// <summary>
        /// Цвет иконки записи/остановки записи
        /// </summary>
        private System.Windows.Media.Brush _startStopRecordIconColor = System.Windows.Media.Brushes.Red;

        #endregion

        #region Constructor

        public ScannerViewModel()
        {
            DataContext = this;

            Scene2D = new Scene3DViewModel
            {
                BackgroundColor = System.Windows.Media.Colors.Gainsboro,
                UseCoordinateSystem = true,
                IsLayerMode = true,
                EnableCoordinateGrid = true,
                IsMovableElements = false,
                CoordinateGridMinY = -250,
                CoordinateGridMaxY = 250,
                IsRotationEnabled = false
            };

            ExpandedScene2D = new Scene3DViewModel
            {
                BackgroundColor = System.Windows.Media.Colors.Gainsboro,
                UseCoordinateSystem = true,
                IsLayerMode = true,
                EnableCoordinateGrid = true,
                IsMovableElements = false,
                CoordinateGridMinY = -250,
                CoordinateGridMaxY = 250,
                IsRotationEnabled = false
            };

            ExpandedScene3D = new Scene3DViewModel
            {
                BackgroundColor = System.Windows.Media.Colors.Gainsboro,
                UseCoordinateSystem = true,
                IsLayerMode = false
            };

            ScannerType = ScannerType.XTL302;
            GroupIntensityNumber = 2;

#if NETCOREAPP
            // Подключение провайдера кодировки 1251
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
#endif
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Отправка уведомления
        /// </summary>
        /// <param name="name">Имя свойства</param>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Observable properties

        public CommandHandler WindowCloseCommand
        {
            get
            {
                return _windowCloseCommand ??= new CommandHandler(p =>
                {

                }, null);
            }
        }

        public CommandHandler WindowClosingEvent
        {
            get
            {
                return _windowClosingEvent ??= new CommandHandler(p =>
                {
                    StoreConfig();
                }, null);
            }
        }

        public CommandHandler WindowLoadedEvent
        {
            get
            {
                return _windowLoadedEvent ??= new CommandHandler(p =>
                {
                    _logger.Debug("Default 2D mode setting.");

                    _logger.Debug("Default 2D mode has been set.");
                }, null);
            }
        }

        public CommandHandler WindowRenderedEvent
        {
            get
            {
                return _windowRenderedEvent ??= new CommandHandler(p =>
                {

                }, null);
            }
        }

        public CommandHandler ExpandViewCommand
        {
            get
            {
                return _expandViewCommand ??= new CommandHandler(p =>
                {
                    _logger.Debug("Opening expanded scanner view.");

                    new ScannerExpandedView(this).Show();

                    _logger.Debug("Expanded scanner view has been opened.");
                }, null);
            }
        }

        public CommandHandler ConnectDisconnectCommand
        {
            get
            {
                return _connectDisconnectCommand ??= new CommandHandler(p =>
                {
                    if (IsConnected)
                    {
                        _logger.Debug("Disconnect.");

                        Task.Run(() =>
                        {
                            Disconnect();
                        });
                    }
                    else
                    {
                        _logger.Debug("Connect.");

                        Task.Run(() =>
                        {
                            Connect();
                        });
                    }
                }, null);
            }
        }

        public CommandHandler StartStopCaptureCommand
        {
            get
            {
                return _startStopCaptureCommand ??= new CommandHandler(p =>
                {
                    if (IsStarted)
                    {
                        _logger.Debug("Stop capture.");

                        Task.Run(() =>
                        {
                            Stop();
                        });
                    }
                    else
                    {
                        _logger.Debug("Start capture.");

                        Task.Run(() =>
                        {
                            Start();
                        });
                    }
                }, null);
            }
        }

        public CommandHandler ScannerParametersDialogCommand
        {
            get
            {
                return _scannerParametersDialogCommand ??= new CommandHandler(p =>
                {
                    if (!IsConfigured || _device == null)
                    {
                        return;
                    }

                    _logger.Debug("Opening scanned parameters dialog.");

                    new ScannerParametersView(_config, _device, ScannerType).ShowDialog();

                    _logger.Debug("Scanner parameters dialog has been closed.");
                }, null);
            }
        }

        public CommandHandler SwitchViewModeCommand
        {
            get
            {
                return _switchViewModeCommand ??= new CommandHandler(p =>
                {
                    Mode = Mode == ViewMode.m2D ? ViewMode.m3D : ViewMode.m2D;
                }, null);
            }
        }

        public CommandHandler StartStopRecordCommand
        {
            get
            {
                return _startStopRecordCommand ??= new CommandHandler(p =>
                {
                    if (Mode == ViewMode.m2D)
                    {
                        return;
                    }

                    IsRecord = !IsRecord;

                    if (!IsRecord)
                    {
                        _logger.Debug("Stopping record.");

                        IsLoading = true;

                        SaveContour();

                        IsLoading = false;

                        _logger.Debug("Record has been stopped.");
                    }
                }, null);
            }
        }

        public CommandHandler Clear3DCommand
        {
            get
            {
                return _clear3DCommand ??= new CommandHandler(p =>
                {
                    if (Mode == ViewMode.m2D)
                    {
                        return;
                    }

                    _logger.Debug("Clearing 3D scene.");

                    ExpandedScene3D?.Clear();

                    _last3DIndex = 0;
                    _recordedColoredPositions = new ConcurrentDictionary<int, List<Point3D<double>>>();
                    _recordedFrames = new List<LaserScannerFrameModel>();

                    _logger.Debug("3D scene has been cleared.");
                }, null);
            }
        }

        /// <summary>
        /// Gets or sets состояние окна
        /// </summary>
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets позиция окна слева
        /// </summary>
        public int Left
        {
            get => _left;
            set
            {
                _left = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets позиция окна сверху
        /// </summary>
        public int Top
        {
            get => _top;
            set
            {
                _top = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets ширина окна
        /// </summary>
        public int Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets высота окна
        /// </summary>
        public int Height
        {
            get => _height;
            set
            {
                _height = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets контекст данных
        /// </summary>
        public ScannerViewModel DataContext
        {
            get => _dataContext;
            private set
            {
                _dataContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Расширенный вид 2D сцены
        /// </summary>
        public Scene3DViewModel ExpandedScene2D
        {
            get => _expandedScene2D;
            set
            {
                _expandedScene2D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Расширенный вид 3D сцены
        /// </summary>
        public Scene3DViewModel ExpandedScene3D
        {
            get => _expandedScene3D;
            set
            {
                _expandedScene3D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Вид 2D сцены
        /// </summary>
        public Scene3DViewModel Scene2D
        {
            get => _scene2D;
            set
            {
                _scene2D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак загрузки
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Режим отрисовки
        /// </summary>
        public ViewMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;

                IsRecordable = _mode == ViewMode.m3D && _isConnected && _isStarted;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип сканера
        /// </summary>
        public ScannerType ScannerType
        {
            get => _scannerType;
            set
            {
                _scannerType = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак подключения
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;

                IsConfigured = _isConnected && !_isStarted;
                IsRecordable = Mode == ViewMode.m3D && _isConnected && _isStarted;

                ConnectDisconnectIcon = _isConnected ? EFontAwesomeIcon.Solid_PlugCircleXmark : EFontAwesomeIcon.Solid_Plug;
                ConnectDisconnectIconColor = _isConnected ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Green;

                StartStopIconColor = _isConnected ? (_isStarted ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Green) : System.Windows.Media.Brushes.Gainsboro;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак запуска
        /// </summary>
        public bool IsStarted
        {
            get => _isStarted;
            set
            {
                _isStarted = value;

                IsConfigured = _isConnected && !_isStarted;
                IsRecordable = Mode == ViewMode.m3D && _isConnected && _isStarted;

                StartStopIcon = _isStarted ? EFontAwesomeIcon.Solid_Stop : EFontAwesomeIcon.Solid_Play;
                StartStopIconColor = _isConnected ? (_isStarted ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Green) : System.Windows.Media.Brushes.Gainsboro;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак проведенной настройки
        /// </summary>
        public bool IsConfigured
        {
            get => _isConfigured;
            set
            {
                _isConfigured = value;

                ScannerSettingsIconColor = _isConfigured ? System.Windows.Media.Brushes.Blue : System.Windows.Media.Brushes.Gainsboro;
                
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак готовности записи
        /// </summary>
        public bool IsRecordable
        {
            get => _isRecordable;
            set
            {
                _isRecordable = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак отображения интенсивности
        /// </summary>
        public bool ShowIntensity
        {
            get => _showIntensity;
            set
            {
                _showIntensity = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Максимальное количество групп интенсивности
        /// </summary>
        public byte GroupIntensityNumber
        {
            get => _groupIntensityNumber;
            set
            {
                _groupIntensityNumber = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак записи
        /// </summary>
        public bool IsRecord
        {
            get => _isRecord;
            set
            {
                _isRecord = value;

                StartStopRecordIcon = _isRecord ? EFontAwesomeIcon.Solid_Square : EFontAwesomeIcon.Solid_Circle;
                StartStopRecordIconColor = _isRecord ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Цвет иконки настроек сканера
        /// </summary>
        public System.Windows.Media.Brush ScannerSettingsIconColor
        {
            get => _scannerSettingsIconColor;
            set
            {
                _scannerSettingsIconColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Иконка подключения/отключения
        /// </summary>
        public EFontAwesomeIcon ConnectDisconnectIcon
        {
            get => _connectDisconnectIcon;
            set
            {
                _connectDisconnectIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Цвет иконки подключения/отключения
        /// </summary>
        public System.Windows.Media.Brush ConnectDisconnectIconColor
        {
            get => _connectDisconnectIconColor;
            set
            {
                _connectDisconnectIconColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Иконка запуска/остановки
        /// </summary>
        public EFontAwesomeIcon StartStopIcon
        {
            get => _startStopIcon;
            set
            {
                _startStopIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Цвет иконки запуска/остановки
        /// </summary>
        public System.Windows.Media.Brush StartStopIconColor
        {
            get => _startStopIconColor;
            set
            {
                _startStopIconColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Иконка записи/остановки
        /// </summary>
        public EFontAwesomeIcon StartStopRecordIcon
        {
            get => _startStopRecordIcon;
            set
            {
                _startStopRecordIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Цвет иконки записи/остановки записи
        /// </summary>
        public System.Windows.Media.Brush StartStopRecordIconColor
        {
            get => _startStopRecordIconColor;
            set
            {
                _startStopRecordIconColor = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Список раскрашенных кадров
        /// </summary>
        private ConcurrentDictionary<int, List<Point3D<double>>> _recordedColoredPositions = new ();

        /// <summary>
        /// Список раскрашенных кадров
        /// </summary>
        private ConcurrentDictionary<int, List<Point3D<double>>> _lastColoredPositions = new ();

        /// <summary>
        /// Список кадров
        /// </summary>
        private List<LaserScannerFrameModel> _recordedFrames = new ();

        /// <summary>
        /// Цвет по умолчанию 2D
        /// </summary>
        private readonly System.Windows.Media.Color _default2DColor = System.Windows.Media.Colors.Red;

        /// <summary>
        /// Цвет по умолчанию 3D
        /// </summary>
        private readonly System.Windows.Media.Color _default3DColor = System.Windows.Media.Colors.Red;

        /// <summary>
        /// Логгер
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Блокировщик потока захвата
        /// </summary>
        private object _captureLocker = new object();

        #endregion

        #region Public methods

        /// <summary>
        /// Установка
        /// </summary>
        /// <param name="scannerSettings">Настройки сканера</param>
        /// <param name="captureSettings">Настройки захвата</param>
        public void SetSettings(ScannerSettingsModel scannerSettings, CaptureSettingsModel captureSettings)
        {
            _scannerSettings = scannerSettings;
            _captureSettings = captureSettings;

            if (_captureSettings != null)
            {
                _captureSettings.SaveToBcp = false;
                _captureSettings.SaveToCcp = false;
                _captureSettings.SaveToLmc = false;
            }
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~ScannerViewModel()
        {
        }

        /// <summary>
        /// Установка параметров
        /// </summary>
        /// <param name="config">Настройки</param>
        public void SetConfig(GlobalConfig config)
        {
            _config = config;
            if (_config != null)
            {
                if (_config.ScannerExpandedConfig.MaxStateForm)
                {
                    WindowState = WindowState.Maximized;
                    return;
                }

                Left = _config.ScannerExpandedConfig.FLeft;
                Top = _config.ScannerExpandedConfig.FTop;

                if (_config.ScannerExpandedConfig.FWidth > 0)
                {
                    Width = _config.ScannerExpandedConfig.FWidth;
                }

                if (_config.ScannerExpandedConfig.FHeight > 0)
                {
                    Height = _config.ScannerExpandedConfig.FHeight;
                }
            }
        }

        /// <summary>
        /// Сохранение настроек
        /// </summary>
        private void StoreConfig()
        {
            if (WindowState == WindowState.Maximized)
            {
                _config.ScannerExpandedConfig.MaxStateForm = true;
            }
            else
            {
                _config.ScannerExpandedConfig.MaxStateForm = false;
                _config.ScannerExpandedConfig.FLeft = Left;
                _config.ScannerExpandedConfig.FTop = Top;
                _config.ScannerExpandedConfig.FWidth = Width;
                _config.ScannerExpandedConfig.FHeight = Height;
            }

            using (FileStream fs = new FileStream(GlobalConfig.ConfigFileName, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GlobalConfig));
                serializer.Serialize(fs, _config);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Подключение
        /// </summary>
        private void Connect()
        {
            if (_isConnected)
            {
                return;
            }

            Regex regex = new Regex(@"([0-9]{1,3}[\.]){3}[0-9]{1,3}");

            if (_scannerSettings == null || _scannerSettings.NetworkParameters == null || !regex.IsMatch(_scannerSettings.NetworkParameters.RemoteAddress))
            {
                MessageBox.Show("Неверно введен IP адрес устройства.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = true;
            });

            _device = GetScanner();

            if (_device == null)
            {
                IsConnected = false;
            }
            else
            {
                _device.DataReceived += OnScannerData;
                _device.ErrorRaised += OnScannerError;

                if (_device.Connect())
                {
                    IsConnected = true;

                    GetScannerParameters();
                }
                else
                {
                    _device.DataReceived -= OnScannerData;
                    _device.ErrorRaised -= OnScannerError;

                    if (_device is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }

                    MessageBox.Show("Не удалось установить соединение со сканером.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = false;
            });
        }

        /// <summary>
        /// Установка параметров сканера
        /// </summary>
        private void GetScannerParameters()
        {
            if (!IsConnected || _device == null)
            {
                return;
            }

            object[] parameters = [];
            if (_device.GetActionParameters(ref parameters))
            {
                if (parameters == null)
                {
                    parameters = [];
                }

                int speed = 0;

                switch (ScannerType)
                {
                    case ScannerType.XTL302:
                        foreach (object param in parameters)
                        {
                            XTL302Lib.Models.XTL302ScannerParametersModel p = param as XTL302Lib.Models.XTL302ScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.RotateSpeed;
                            }
                        }
                        break;
                    case ScannerType.Pavo2:
                        foreach (object param in parameters)
                        {
                            Pavo2ScannerParametersModel p = param as Pavo2ScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.RotateSpeed;
                            }
                        }
                        break;
                    case ScannerType.LSD102A:
                        foreach (object param in parameters)
                        {
                            LSD102AScannerParametersModel p = param as LSD102AScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.RotateSpeed;
                            }
                        }
                        break;
                    case ScannerType.LSHS1:
                        foreach (object param in parameters)
                        {
                            LSHS1ScannerParametersModel p = param as LSHS1ScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.RotateSpeed;
                            }
                        }
                        break;
                    case ScannerType.SickLMC5xx:
                        foreach (object param in parameters)
                        {
                            SickLmc5xxLib.Model.SickLmc5xxScannerParametersModel p = param as SickLmc5xxLib.Model.SickLmc5xxScannerParametersModel;
                            if (p != null)
                            {
                                speed = (int)p.RotateSpeed;
                            }
                        }
                        break;
                    case ScannerType.GL:
                        GLParametersModel glParameters = new GLParametersModel();
                        speed = glParameters.RotateSpeed;
                        break;
                    case ScannerType._3i:
                        foreach (object param in parameters)
                        {
                            _3iT1ScannerLib.Models._3iT1ScannerParametersModel p = param as _3iT1ScannerLib.Models._3iT1ScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.FrameRate;
                            }
                        }
                        break;
                    case ScannerType.ILSF13:
                        foreach (object param in parameters)
                        {
                            ILSF13Lib.Models.ILSF13ScannerParametersModel p = param as ILSF13Lib.Models.ILSF13ScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.RotateSpeed;
                            }
                        }
                        break;
                    case ScannerType.CX1S3:
                        foreach (object param in parameters)
                        {
                            CX1S3Lib.Models.CX1S3ScannerParametersModel p = param as CX1S3Lib.Models.CX1S3ScannerParametersModel;
                            if (p != null)
                            {
                                speed = p.RotateSpeed;
                            }
                        }
                        break;
                }

                if (speed > 0 && _captureSettings != null)
                {
                    _zOffset = (_captureSettings.Speed * 100.0) / (3.6 * speed);
                }
            }
        }

        /// <summary>
        /// Отключение
        /// </summary>
        public void Disconnect()
        {
            if (_device == null)
            {
                IsConnected = false;

                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = true;
            });

            Stop();

            _device.DataReceived -= OnScannerData;
            _device.ErrorRaised -= OnScannerError;
            _device.Disconnect();

            if (_device is IDisposable disposable)
            {
                disposable.Dispose();
            }

            IsConnected = false;

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = false;
            });
        }

        /// <summary>
        /// Получение сканера
        /// </summary>
        /// <returns>Сканер</returns>
        private IClient GetScanner()
        {
            IClient device = null;

            if (_scannerSettings == null || _scannerSettings.NetworkParameters == null)
            {
                return device;
            }

            switch (ScannerType)
            {
                case ScannerType.XTL302:
                    device = new XTL302Lib.Models.XTL302(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.Timeout);
                    break;
                case ScannerType.Pavo2:
                    device = new Pavo2(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.Timeout);
                    break;
                case ScannerType.LSD102A:
                    device = new LSD102A(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.Timeout);
                    break;
                case ScannerType.LSHS1:
                    device = new LSHS1(_scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.DifopPort, _scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.Timeout);
                    break;
                case ScannerType.SickLMC5xx:
                    device = new SickLmc5xx(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.Timeout);
                    break;
                case ScannerType.GL:
                    device = new GLLib.Models.GL(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.Timeout);
                    break;
                case ScannerType._3i:
                    device = new _3iT1ScannerLib.Models._3iT1Scanner(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort);
                    break;
                case ScannerType.ILSF13:
                    device = new ILSF13Lib.Models.ILSF13(_scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.MsopPort, 0);
                    break;
                case ScannerType.CX1S3:
                    device = new CX1S3Lib.Models.CX1S3(_scannerSettings.NetworkParameters.MsopPort, _scannerSettings.NetworkParameters.DifopPort, _scannerSettings.NetworkParameters.RemoteAddress, _scannerSettings.NetworkParameters.Timeout);
                    break;
            }

            return device;
        }

        /// <summary>
        /// Старт
        /// </summary>
        private void Start()
        {
            if (_isStarted)
            {
                return;
            }

            if (_device == null)
            {
                IsStarted = false;
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = true;
            });

            _lastColoredPositions = new ConcurrentDictionary<int, List<Point3D<double>>>();
            _recordedColoredPositions = new ConcurrentDictionary<int, List<Point3D<double>>>();
            _recordedFrames = new List<LaserScannerFrameModel>();

            if (_device.StartAction())
            {
                IsStarted = true;
            }
            else
            {
                MessageBox.Show("Не удалось запустить захват со сканера.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = false;
            });
        }

        /// <summary>
        /// Остановка
        /// </summary>
        private void Stop()
        {
            if (!_isStarted)
            {
                return;
            }

            if (_device == null)
            {
                IsStarted = false;
                return;
            }

            lock (_captureLocker)
            {
                IsStarted = false;
            }

            _device.StopAction();
        }

        /// <summary>
        /// Событие изменения данных
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">Аргументы события</param>
        private void OnScannerData(object sender, NetworkDataReceivedEventArgs e)
        {
            if (e.Data is XTL302Lib.Models.XTL302ScannerFrameModel xtl302Frame)
            {
                HandleFrame(xtl302Frame.LaserScanerFrame);

                return;
            }

            if (e.Data is Pavo2ScannerFrameModel pavo2Frame)
            {
                HandleFrame(pavo2Frame.LaserScanerFrame);

                return;
            }

            if (e.Data is LSD102AScannerFrameModel lsd102AFrame)
            {
                HandleFrame(lsd102AFrame.LaserScanerFrame);

                return;
            }

            if (e.Data is LSHS1ScannerFrameModel lshs1Frame)
            {
                HandleFrame(lshs1Frame.LaserScanerFrame);

                return;
            }

            if (e.Data is SickLmc5xxScannerFrameModel sickLmc5xxFrame)
            {
                HandleFrame(sickLmc5xxFrame.LaserScanerFrame);

                return;
            }

            if (e.Data is GLScannerFrameModel glFrame)
            {
                HandleFrame(glFrame.LaserScanerFrame);

                return;
            }

            if (e.Data is _3iT1ScannerLib.Models._3iT1ScannerFrameModel _3iT1Frame)
            {
                HandleFrame(_3iT1Frame.LaserScanerFrame);

                return;
            }

            if (e.Data is ILSF13Lib.Models.ILSF13ScannerFrameModel ilsf13Frame)
            {
                HandleFrame(ilsf13Frame.LaserScanerFrame);

                return;
            }

            if (e.Data is CX1S3Lib.Models.CX1S3ScannerFrameModel cx1S3Frame)
            {
                HandleFrame(cx1S3Frame.LaserScanerFrame);
            }
        }

        /// <summary>
        /// Событие возникновения ошибки
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">Аргументы события</param>
        private void OnScannerError(object sender, ErrorRaisedEventArgs e)
        {
            MessageBox.Show(e.ErrorText ?? "", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);

            Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = false;
            });
        }
        
        /// <summary>
        /// Обработка кадра
        /// </summary>
        /// <param name="frame">Кадр</param>
        private void HandleFrame(LaserScannerFrameModel frame)
        {
            lock (_captureLocker)
            {
                if (!IsStarted)
                {
                    return;
                }
            }

            List<Point3D<double>> positions = frame.Lines[0];
            HandleColoredPositions(positions);

            if (_lastColoredPositions.Any())
            {
                int contourIndex = 0;

                foreach (KeyValuePair<int, List<Point3D<double>>> pair in _lastColoredPositions)
                {
                    List<Point3D<double>> positions3d = new List<Point3D<double>>(pair.Value);
                    System.Windows.Media.Color color2d = _default2DColor;
                    System.Windows.Media.Color color3d = _default3DColor;

                    if (ShowIntensity)
                    {
                        color3d = color2d = DrawTools.GetSpectrumColor(pair.Key, GroupIntensityNumber);
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Scene2D is not null)
                        {
                            Scene2D.Update(contourIndex, positions3d, _default2DColor, 3);
                        }

                        if (ExpandedScene2D is not null && Mode == ViewMode.m2D)
                        {
                            ExpandedScene2D.Update(contourIndex, positions3d, color2d, 3);
                        }

                        if (ExpandedScene3D is not null && Mode == ViewMode.m3D)
                        {
                            ExpandedScene3D.Update(contourIndex, positions3d, color3d, 2);
                        }
                    });

                    contourIndex++;
                }

                if (IsRecord && Mode == ViewMode.m3D)
                {
                    _recordedFrames.Add(frame);

                    foreach (KeyValuePair<int, List<Point3D<double>>> pair in _recordedColoredPositions)
                    {
                        List<Point3D<double>> positions3d = new List<Point3D<double>>(pair.Value);
                        System.Windows.Media.Color color = _default3DColor;

                        if (ShowIntensity)
                        {
                            color = DrawTools.GetSpectrumColor(pair.Key, GroupIntensityNumber);
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _expandedScene3D?.Update(contourIndex, positions3d, color, 2);
                        });

                        contourIndex++;
                    }

                    _last3DIndex++;
                }
            }
        }

        /// <summary>
        /// Обработка раскраски кадра
        /// </summary>
        /// <param name="positions">Позиции</param>
        private void HandleColoredPositions(List<Point3D<double>> positions)
        {
            _lastColoredPositions = new ConcurrentDictionary<int, List<Point3D<double>>>();

            foreach (Point3D<double> lastPosition in positions.OrderBy(p => p.Intensity))
            {
                int groupIndex = (int)Math.Round(lastPosition.Intensity / 255.0 * (GroupIntensityNumber - 1));

                if (!_lastColoredPositions.TryGetValue(groupIndex, out List<Point3D<double>> coloredPositions))
                {
                    coloredPositions = new List<Point3D<double>>();
                    _lastColoredPositions.TryAdd(groupIndex, coloredPositions);
                }

                coloredPositions.Add(lastPosition);
            }

            if (IsRecord)
            {
                foreach (Point3D<double> lastPosition in positions.Select(p => new Point3D<double>(p.X, p.Y, p.Z - _last3DIndex * _zOffset, p.Intensity)).OrderBy(p => p.Intensity))
                {
                    int groupIndex = (int)Math.Round(lastPosition.Intensity / 255.0 * (GroupIntensityNumber - 1));

                    if (!_recordedColoredPositions.TryGetValue(groupIndex, out List<Point3D<double>> coloredPositions))
                    {
                        coloredPositions = new List<Point3D<double>>();
                        _recordedColoredPositions.TryAdd(groupIndex, coloredPositions);
                    }

                    coloredPositions.Add(lastPosition);
                }
            }
        }

        /// <summary>
        /// Сохранение контура
        /// </summary>
        private void SaveContour()
        {
            if (_captureSettings == null)
            {
                return;
            }

            if (_captureSettings.SaveToCcp)
            {
                SaveCCP();
            }

            if (_captureSettings.SaveToBcp)
            {
                SaveBCP();
            }

            if (_captureSettings.SaveToLmc)
            {
                SaveLMC();
            }

            if (_captureSettings.SaveToXyz)
            {
                SaveXYZ();
            }

            if (_captureSettings.SaveToPcd)
            {
                SavePCD();
            }
        }

        /// <summary>
        /// Сохранение CCP
        /// </summary>
        private void SaveCCP()
        {
            if (_recordedFrames == null || !_recordedFrames.Any())
            {
                return;
            }

            string dir = "";
            if (_captureSettings != null)
            {
                dir = _captureSettings.SaveDir;
            }

            string fileName = Name.Replace(" ", "_") + ".ccp";
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                fileName = Path.Combine(dir, fileName);
            }

            _logger.Info($"Storing CCP...");

            ContourCcpFormat format = new ContourCcpFormat();
            format.Contours = new List<SyreRix.FormatProcessor.Interfaces.IContour2D>();
            foreach (LaserScannerFrameModel recordedFrame in _recordedFrames)
            {
                ContourCcp frame = new ContourCcp();
                frame.Timestamp = recordedFrame.Timestamp;
                frame.Lines = new List<List<SyreRix.FormatProcessor.Shared.Point2D>>();
                foreach (List<Point3D<double>> line in recordedFrame.Lines)
                {
                    List<SyreRix.FormatProcessor.Shared.Point2D> linePoints = new List<SyreRix.FormatProcessor.Shared.Point2D>();
                    foreach (Point3D<double> point in line)
                    {
                        linePoints.Add(new SyreRix.FormatProcessor.Shared.Point2D(point.X, point.Y));
                    }
                    frame.Lines.Add(linePoints);
                }
                format.Contours.Add(frame);
            }
            format.SaveToFile(fileName);

            _logger.Info($"File {fileName} has been stored.");
        }

        /// <summary>
        /// Сохранение BCP
        /// </summary>
        private void SaveBCP()
        {
            if (_recordedFrames == null || !_recordedFrames.Any())
            {
                return;
            }

            string dir = "";
            if (_captureSettings != null)
            {
                dir = _captureSettings.SaveDir;
            }

            string fileName = Name.Replace(" ", "_") + ".bcp";
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                fileName = Path.Combine(dir, fileName);
            }

            _logger.Info($"Storing BCP...");

            ContourBcpFormat bcp = new ContourBcpFormat();
            bcp.Contours = new List<SyreRix.FormatProcessor.Interfaces.IContour2D>();
            foreach (LaserScannerFrameModel recordedFrame in _recordedFrames)
            {
                ContourBcp frame = new ContourBcp();
                frame.Timestamp = recordedFrame.Timestamp;
                frame.Lines = new List<List<SyreRix.FormatProcessor.Shared.Point2D>>();

                foreach (List<Point3D<double>> line in recordedFrame.Lines)
                {
                    List<SyreRix.FormatProcessor.Shared.Point2D> linePoints = new List<SyreRix.FormatProcessor.Shared.Point2D>();
                    foreach (Point3D<double> point in line)
                    {
                        linePoints.Add(new SyreRix.FormatProcessor.Shared.Point2D(point.X, point.Y));
                    }

                    frame.Lines.Add(linePoints);
                }

                bcp.Contours.Add(frame);
            }

            bcp.SaveToFile(fileName);

            _logger.Info($"File {fileName} has been stored.");
        }

        /// <summary>
        /// Сохранение LMC
        /// </summary>
        private void SaveLMC()
        {
            if (_recordedFrames == null || !_recordedFrames.Any())
            {
                return;
            }

            string dir = "";
            if (_captureSettings != null)
            {
                dir = _captureSettings.SaveDir;
            }

            string fileName = Name.Replace(" ", "_") + ".lmc";
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                fileName = Path.Combine(dir, fileName);
            }

            _logger.Info($"Storing LMC...");

            List<Point3D<double>> coloredPositions = new List<Point3D<double>>();
            double zV = 0;
            foreach (LaserScannerFrameModel recordedFrame in _recordedFrames)
            {
                foreach (List<Point3D<double>> line in recordedFrame.Lines)
                {
                    foreach (Point3D<double> point in line)
                    {
                        coloredPositions.Add(new Point3D<double>
                        {
                            X = point.X,
                            Y = point.Y,
                            Z = zV,
                            Intensity = point.Intensity,
                        });
                    }
                }

                zV -= _zOffset;
            }

            List<Point3D<double>> sortedColoredPositions = coloredPositions.OrderBy(v => v.Z).ThenBy(v => v.X).ThenBy(v => v.Y).ToList();

            using (FileStream file = File.Open(fileName, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(file))
                {
                    bw.Write(BitConverter.ToUInt64(Encoding.ASCII.GetBytes("LMC  3.0"), 0));
                    bw.Write(DateTime.Now.ToFileTime());
                    WriteString1251(bw, "xXXXxxXXX");
                    WriteString1251(bw, "ScannerEmulation");

                    bw.Write((byte)1);

                    int contourCount = sortedColoredPositions.Select(v => v.Z).Distinct().Count();
                    bw.Write(contourCount);

                    if (contourCount > 0)
                    {
                        double z = double.MinValue;
                        List<Point2D<float>> contourPoints = new List<Point2D<float>>();

                        foreach (Point3D<double> point in sortedColoredPositions)
                        {
                            if (point.Z != z)
                            {
                                if (contourPoints.Any())
                                {
                                    SaveSingleContour(bw, contourPoints);
                                }

                                contourPoints = new List<Point2D<float>>();
                                bw.Write((float)point.Z);
                                z = point.Z;
                            }

                            contourPoints.Add(new Point2D<float>
                            {
                                X = (float)point.X,
                                Y = (float)point.Y
                            });
                        }

                        if (contourPoints.Any())
                        {
                            SaveSingleContour(bw, contourPoints);
                        }
                    }
                }
            }

            _logger.Info($"File {fileName} has been stored.");
        }

        /// <summary>
        /// Сохранение XYZ
        /// </summary>
        private void SaveXYZ()
        {
            if (_recordedFrames == null || !_recordedFrames.Any())
            {
                return;
            }

            string dir = "";
            if (_captureSettings != null)
            {
                dir = _captureSettings.SaveDir;
            }

            string fileName = Name.Replace(" ", "_") + ".xyz";
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                fileName = Path.Combine(dir, fileName);
            }

            _logger.Info($"Storing XYZ...");

            List<string> xyzLines = new List<string>();
            double zV = 0;

            foreach (LaserScannerFrameModel recordedFrame in _recordedFrames)
            {
                foreach (List<Point3D<double>> line in recordedFrame.Lines)
                {
                    foreach (Point3D<double> point in line)
                    {
                        xyzLines.Add($"C {point.X.ToString(CultureInfo.InvariantCulture)} {point.Y.ToString(CultureInfo.InvariantCulture)} {zV.ToString(CultureInfo.InvariantCulture)}");
                    }
                }

                zV -= _zOffset;
            }

            int pointCount = xyzLines.Count;

            xyzLines.Insert(0, "");
            xyzLines.Insert(0, pointCount.ToString());

            if (xyzLines.Any())
            {
                File.WriteAllLines(fileName, xyzLines.ToArray());
            }

            _logger.Info($"File {fileName} has been stored.");
        }

        /// <summary>
        /// Сохранение PCD
        /// </summary>
        private void SavePCD()
        {
            if (_recordedFrames == null || !_recordedFrames.Any())
            {
                return;
            }

            string dir = "";
            if (_captureSettings != null)
            {
                dir = _captureSettings.SaveDir;
            }

            string fileName = Name.Replace(" ", "_") + ".pcd";
            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                fileName = Path.Combine(dir, fileName);
            }

            _logger.Info($"Storing PCD...");

            List<Point3D<double>> coloredPositions = new List<Point3D<double>>();
            double zV = 0;
            foreach (LaserScannerFrameModel recordedFrame in _recordedFrames)
            {
                foreach (List<Point3D<double>> line in recordedFrame.Lines)
                {
                    foreach (Point3D<double> point in line)
                    {
                        coloredPositions.Add(new Point3D<double>
                        {
                            X = point.X,
                            Y = point.Y,
                            Z = zV,
                            Intensity = point.Intensity,
                        });
                    }
                }

                zV -= _zOffset;
            }

            using (StreamWriter sw = new StreamWriter(fileName))
            {
                sw.WriteLine("# .PCD v0.7 - Point Cloud Data file format");
                sw.WriteLine("VERSION 0.7");
                sw.WriteLine("FIELDS x y z i");
                sw.WriteLine("SIZE 4 4 4 1"); // x - 4 byte, y - 4 byte, z - 4 byte, i - 1 byte
                sw.WriteLine("TYPE F F F U");
                sw.WriteLine("COUNT 1 1 1 1");
                sw.WriteLine($"WIDTH {coloredPositions.Count}");
                sw.WriteLine("HEIGHT 1");
                sw.WriteLine("VIEWPOINT 0 0 0 1 0 0 0");
                sw.WriteLine($"POINTS {coloredPositions.Count}");
                sw.WriteLine("DATA ascii");

                for (int j = 0; j < coloredPositions.Count; j++)
                {
                    sw.WriteLine($"{coloredPositions[j].X.ToString(CultureInfo.InvariantCulture)} {coloredPositions[j].Y.ToString(CultureInfo.InvariantCulture)} {coloredPositions[j].Z.ToString(CultureInfo.InvariantCulture)} {coloredPositions[j].Intensity}");
                }
            }

            _logger.Info($"File {fileName} has been stored.");
        }

        /// <summary>
        /// Запись строки в виде байтов
        /// </summary>
        /// <param name="bw">Поток</param>
        /// <param name="s">Строка</param>
        private void WriteString1251(BinaryWriter bw, string s)
        {
            byte[] b = Encoding.GetEncoding(1251).GetBytes(s);
            bw.Write((byte)b.Length);
            bw.Write(b);
        }

        /// <summary>
        /// Сохранение одного контура
        /// </summary>
        /// <param name="bw">Поток</param>
        /// <param name="contourPoints">Точки контура</param>
        private void SaveSingleContour(BinaryWriter bw, List<Point2D<float>> contourPoints)
        {
            bw.Write(contourPoints.Count);
            foreach (Point2D<float> point in contourPoints)
            {
                bw.Write(point.X);
                bw.Write(point.Y);
                bw.Write((byte)255);
            }
        }

        #endregion
    }
}
