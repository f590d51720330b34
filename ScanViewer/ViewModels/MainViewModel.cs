/*
 * Drives the main window. On load it restores saved window bounds from config.xml and scanner
 * definitions from settings.xml, then builds one ScannerViewModel per configured scanner. On close
 * it saves the bounds and disconnects the scanners. One GlobalConfig instance is shared with every
 * scanner view model and with the settings and About dialogs, so bounds they store end up in the
 * object this class writes. After the settings dialog is accepted, connected scanners are
 * disconnected, the list is rebuilt from settings.xml, and the same positions are reconnected.
 */
namespace ScanViewer.ViewModels
{
    using ScanViewer.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using static Contracts.Controls.Tool3D.ViewModels.Scene3DViewModel;
    using System.Threading;
    using NLog;
    using Contracts.Controls.Tool3D.Views;
    using System.Windows;
    using Models;
    using Contracts;
    using Contracts.Commands;

    public class MainViewModel : INotifyPropertyChanged
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each command is created on first access and cached. Its action forwards to the private
        /// method under Commands.
        /// </summary>
        private CommandHandler _openSettingsCommand;
        public CommandHandler OpenSettingsCommand
        {
            get { return _openSettingsCommand ?? (_openSettingsCommand = new CommandHandler((p) => { OpenSettings(p); }, null)); }
        }

        private CommandHandler _aboutCommand;
        public CommandHandler AboutCommand
        {
            get { return _aboutCommand ?? (_aboutCommand = new CommandHandler((p) => { About(p); }, null)); }
        }

        private CommandHandler _windowCloseCommand;
        public CommandHandler WindowCloseCommand
        {
            get { return _windowCloseCommand ?? (_windowCloseCommand = new CommandHandler((p) => { }, null)); }
        }


        /// <summary>
        /// RestoreConfig must run first because it may replace _config. RestoreScannerViews then
        /// hands that same object to each scanner view model. In the reverse order, the scanners
        /// would hold the constructor's default config, which is not the one StoreConfig writes.
        /// </summary>
        private CommandHandler _windowLoadedEvent;
        public CommandHandler WindowLoadedEvent
        {
            get
            {
                return _windowLoadedEvent ??
                    (_windowLoadedEvent = new CommandHandler((p) =>
                    {
                        RestoreConfig();
                        RestoreSettings();
                    }, null));
            }
        }

        private CommandHandler _windowRenderedEvent;
        public CommandHandler WindowRenderedEvent
        {
            get { return _windowRenderedEvent ?? (_windowRenderedEvent = new CommandHandler((p) => { }, null)); }
        }

        private CommandHandler _windowClosingEvent;
        public CommandHandler WindowClosingEvent
        {
            get
            {
                return _windowClosingEvent ??
                    (_windowClosingEvent = new CommandHandler((p) =>
                    {
                        // Bounds are saved before scanners are disconnected, so the config file is
                        // written even if disconnecting takes time. IsLoading brackets the
                        // disconnect for bound views.
                        StoreConfig();

                        IsLoading = true;
                        Disconnect();
                        IsLoading = false;

                        // This blocks the calling thread for 500 milliseconds before the close
                        // continues.
                        Thread.Sleep(500);
                    }, null));
            }
        }

        private System.Windows.WindowState _windowState;
        public System.Windows.WindowState WindowState
        {
            get
            {
                return _windowState;
            }
            set
            {
                _windowState = value;
                OnPropertyChanged("WindowState");
            }
        }
        private int _left;
        public int Left
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
                OnPropertyChanged("Left");
            }
        }
        private int _top;
        public int Top
        {
            get
            {
                return _top;
            }
            set
            {
                _top = value;
                OnPropertyChanged("Top");
            }
        }

        /// <summary>
        /// These defaults match ViewConfig's defaults. They stay in effect when the stored width or
        /// height is zero or negative.
        /// </summary>
        private int _width = 500;
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        private int _height = 300;
        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Set by RestoreScannerViews to the number of three-wide rows needed for the scanner list.
        /// </summary>
        private int _scannerPanelRows;
        public int ScannerPanelRows
        {
            get
            {
                return _scannerPanelRows;
            }
            set
            {
                _scannerPanelRows = value;
                OnPropertyChanged("ScannerPanelRows");
            }
        }


        /// <summary>
        /// RestoreScannerViews replaces this collection wholesale. The setter's notification makes
        /// bindings pick up the new instance.
        /// </summary>
        private ObservableCollection<ScannerViewModel> _scanners = new ObservableCollection<ScannerViewModel>();
        public ObservableCollection<ScannerViewModel> Scanners
        {
            get
            {
                return _scanners;
            }
            set
            {
                _scanners = value;
                OnPropertyChanged("Scanners");
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        private GlobalConfig _config;
        private Models.SettingsModel _settings;

        /// <summary>
        /// Starting with a default config means StoreConfig always has an object to write, even if
        /// no config file exists.
        /// </summary>
        public MainViewModel()
        {
            _config = new GlobalConfig();
        }

        ~MainViewModel()
        {

        }

        /// <summary>
        /// With no file, the current config is kept. A file that fails to deserialise is replaced
        /// by defaults and later overwritten by StoreConfig.
        /// </summary>
        private void RestoreConfig()
        {
            XmlSerializer deSer = new XmlSerializer(typeof(GlobalConfig));
            if (File.Exists(GlobalConfig.ConfigFileName))
            {

                using var reader = new FileStream(GlobalConfig.ConfigFileName, FileMode.Open);
                try
                {
                    _config = (GlobalConfig)deSer.Deserialize(reader);
                }
                catch
                {
                    _config = new GlobalConfig();
                }
            }

            if (_config != null)
            {
                if (_config.MainConfig.MaxStateForm)
                {
                    WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {

                    // A maximised entry only sets WindowState, so the normal bounds keep their
                    // current values.
                    Left = _config.MainConfig.FLeft;
                    Top = _config.MainConfig.FTop;
                    // Non-positive stored sizes keep the current Width and Height, which are 500
                    // and 300 at start.
                    if (_config.MainConfig.FWidth > 0)
                        Width = _config.MainConfig.FWidth;
                    if (_config.MainConfig.FHeight > 0)
                        Height = _config.MainConfig.FHeight;
                }
            }
        }

        /// <summary>
        /// When the window is maximised, only the flag is written. The last normal bounds stay in
        /// MainConfig.
        /// </summary>
        private void StoreConfig()
        {
            if (_config == null)
                return;

            if (WindowState == System.Windows.WindowState.Maximized)
            {
                _config.MainConfig.MaxStateForm = true;
            }
            else
            {
                _config.MainConfig.MaxStateForm = false;
                _config.MainConfig.FLeft = Left;
                _config.MainConfig.FTop = Top;
                _config.MainConfig.FWidth = Width;
                _config.MainConfig.FHeight = Height;
            }

            // This writes the whole shared GlobalConfig, including sections that the About dialog
            // and other windows updated in the same object.
            XmlSerializer ser = new XmlSerializer(typeof(GlobalConfig));

            using var writer = new FileStream(GlobalConfig.ConfigFileName, FileMode.Create);
            ser.Serialize(writer, _config);
        }

        /// <summary>
        /// Starts from an empty SettingsModel. A missing file or a failed deserialisation keeps
        /// that empty model instead of stopping the load.
        /// </summary>
        private void RestoreSettings()
        {
            Models.SettingsModel settings = new();

            XmlSerializer deSer = new XmlSerializer(typeof(Models.SettingsModel));
            if (File.Exists(GlobalConfig.SettingsFileName))
            {
                using var reader = new FileStream(GlobalConfig.SettingsFileName, FileMode.Open);
                try
                {
                    // If the cast yields null, _settings becomes null and RestoreScannerViews
                    // returns without changing the scanner list.
                    settings = deSer.Deserialize(reader) as Models.SettingsModel;
                }
                catch
                {
                }
            }

            _settings = settings;

            RestoreScannerViews();
        }

        /// <summary>
        /// If settings or their scanner list are null, the existing Scanners and ScannerPanelRows
        /// stay as they were.
        /// </summary>
        private void RestoreScannerViews()
        {
            if (_settings == null || _settings.Scanners == null)
                return;


            // Scanners are laid out three per row. For example, 7 scanners give 7 / 3.0 = 2.33,
            // which rounds up to 3 rows, and 0 scanners give 0 rows.
            ScannerPanelRows = (int)Math.Ceiling(_settings.Scanners.Count / 3.0);

            // Previous view models are dropped here without being disconnected. OpenSettings
            // disconnects connected ones before calling RestoreSettings.
            Scanners = new ObservableCollection<ScannerViewModel>();

            foreach (ScannerSettingsModel scannerSettings in _settings.Scanners)
            {
                ScannerViewModel vm = new ScannerViewModel()
                {
                    ScannerType = scannerSettings.ScannerType,
                    Name = scannerSettings.Name
                };

                // Every scanner receives the same CaptureSettings and the same GlobalConfig
                // instance.
                vm.SetSettings(scannerSettings, _settings.CaptureSettings);
                vm.SetConfig(_config);

                Scanners.Add(vm);
            }
        }

        /// <summary>
        /// The command runs only for scanners reporting IsConnected, so scanners that are already
        /// disconnected are left alone.
        /// </summary>
        private void Disconnect()
        {
            foreach (ScannerViewModel scannerVM in Scanners)
            {
                if (scannerVM.IsConnected)
                    scannerVM.ConnectDisconnectCommand.Execute(null);
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #region Commands
        /// <summary>
        /// Nothing changes unless the dialog returns true. Connected scanners are remembered by
        /// list position rather than by object, because RestoreSettings replaces every view model.
        /// </summary>
        private async void OpenSettings(object p)
        {
            if (new Views.SettingsView(_config, _settings).ShowDialog() == true)
            {
                IsLoading = true;
                // For example, if scanners 0 and 2 are connected, this holds [0, 2], and the new
                // view models at positions 0 and 2 are connected again. Positions beyond the new
                // list's length match nothing.
                List<int> connectedScannerIndex = new();
                if (Scanners.Any())
                {
                    int scannerIndex = 0;
                    foreach (ScannerViewModel scannerVM in Scanners)
                    {
                        if (scannerVM.IsConnected)
                            connectedScannerIndex.Add(scannerIndex);

                        scannerIndex++;
                    }

                    // Awaited off the UI thread, so the disconnects have finished before
                    // RestoreSettings replaces the view models.
                    await Task.WhenAll(connectedScannerIndex.Select(index => Task.Run(Scanners[index].Disconnect)));
                }
                RestoreSettings();
                // The recorded indices are connected on the new view models.
                foreach (ScannerViewModel scannerVM in Scanners.Where((vm, index) => connectedScannerIndex.Contains(index)))
                {
                    scannerVM.ConnectDisconnectCommand.Execute(null);
                }
                // Cleared only after the reconnect commands have been issued, so bound views show
                // loading for the whole swap.
                IsLoading = false;

            }
        }

        /// <summary>
        /// ShowDialog keeps the About window modal until it closes.
        /// </summary>
        private void About(object p)
        {
            // The dialog shares this GlobalConfig, so its stored bounds end up in the object that
            // StoreConfig later writes.
            new Views.AboutView(_config).ShowDialog();
        }
        #endregion Commands
    }
}
