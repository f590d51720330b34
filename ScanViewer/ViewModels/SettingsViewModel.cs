/*
 * Backs the settings window. Commands are created lazily and then reused. SetConfig copies saved
 * window geometry from a GlobalConfig into the bindable properties. The closing command writes
 * that geometry back through StoreConfig. SetSettings hands in the SettingsModel the window edits;
 * Add and Remove change its scanner list, and Save writes it to settings.xml and closes the
 * dialog. StoreConfig does nothing until SetConfig has supplied a config.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using Contracts.Commands;
using ScanViewer.Models;

namespace ScanViewer.ViewModels
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A bare file name, so the FileStream resolves it against the process's current working
        /// directory.
        /// </summary>
        const string SettingsFileName = "settings.xml";

        #region Executable Commands
        private CommandHandler? _windowCloseCommand;
        private CommandHandler? _windowLoadedEvent;
        private CommandHandler? _windowRenderedEvent;
        private CommandHandler? _windowClosingEvent;

        private CommandHandler? _addCommand;
        private CommandHandler? _removeCommand;
        private CommandHandler? _saveCommand;
        #endregion

        #region Properties
        private WindowState _windowState;
        private int _left;
        private int _top;
        /// <summary>
        /// Fallback size of 500 by 300, kept when the stored config holds a non-positive width or
        /// height.
        /// </summary>
        private int _width = 500;
        private int _height = 300;
        private SettingsModel? _settings;
        private ScannerSettingsModel? _selectedScanner;
        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Each command is built on first access via ??, so bindings always get the same instance;
        /// the three window commands before closing do nothing.
        /// </summary>
        public CommandHandler WindowCloseCommand => _windowCloseCommand ?? (_windowCloseCommand = new CommandHandler(obj =>
        {
        }));

        public CommandHandler WindowLoadedEvent => _windowLoadedEvent ?? (_windowLoadedEvent = new CommandHandler(obj =>
        {
        }));

        public CommandHandler WindowRenderedEvent => _windowRenderedEvent ?? (_windowRenderedEvent = new CommandHandler(obj =>
        {
        }));

        /// <summary>
        /// Persists window geometry every time the window closes, whether or not Save was pressed;
        /// the scanner settings are not written here.
        /// </summary>
        public CommandHandler WindowClosingEvent => _windowClosingEvent ?? (_windowClosingEvent = new CommandHandler(obj =>
        {
            StoreConfig();
        }));

        /// <summary>
        /// Creates a SettingsModel if none was set. If Scanners itself is null, the ?. skips the
        /// add silently. The new entry carries the constructor defaults: type XTL302 and name
        /// "Scanner".
        /// </summary>
        public CommandHandler AddCommand => _addCommand ?? (_addCommand = new CommandHandler(p =>
        {
            if (Settings == null)
            {
                Settings = new SettingsModel();
            }
            Settings.Scanners?.Add(new ScannerSettingsModel());
        }));
        /// <summary>
        /// Does nothing unless both a settings object and a selection exist. Afterwards the
        /// selection is cleared so no property points at a removed entry.
        /// </summary>
        public CommandHandler RemoveCommand => _removeCommand ?? (_removeCommand = new CommandHandler(p =>
        {
            if (Settings == null || SelectedScanner == null) return;
            Settings.Scanners?.Remove(SelectedScanner);
            SelectedScanner = null;
        }));
        public CommandHandler SaveCommand => _saveCommand ?? (_saveCommand = new CommandHandler(p =>
        {
            // The file is written before the dialog closes, so a failed write throws before
            // DialogResult is set.
            StoreSettings();
            if (p == null) return;
            // The parameter must be a Window or this cast throws. The window must also have been
            // opened with ShowDialog, because setting DialogResult otherwise throws; setting it
            // also closes the dialog.
            var window = (System.Windows.Window)p;
            window.DialogResult = true;
            window?.Close();
        }));

        public WindowState WindowState
        {
            get => _windowState;
            set { _windowState = value; OnPropertyChanged("WindowState"); }
        }
        public int Left
        {
            get => _left;
            set { _left = value; OnPropertyChanged("Left"); }
        }
        public int Top
        {
            get => _top;
            set { _top = value; OnPropertyChanged("Top"); }
        }
        public int Width
        {
            get => _width;
            set { _width = value; OnPropertyChanged("Width"); }
        }
        public int Height
        {
            get => _height;
            set { _height = value; OnPropertyChanged("Height"); }
        }
        public SettingsModel? Settings
        {
            get => _settings;
            set { _settings = value; OnPropertyChanged("Settings"); }
        }
        public ScannerSettingsModel? SelectedScanner
        {
            get => _selectedScanner;
            set { _selectedScanner = value; OnPropertyChanged("SelectedScanner"); }
        }


        /// <summary>
        /// Null until SetConfig runs; StoreConfig checks it and exits early while it is null.
        /// </summary>
        GlobalConfig? _config;

        public SettingsViewModel()
        {
            SelectedScanner = null;
        }

        /// <summary>
        /// When the stored state is maximized, only WindowState changes and position and size keep
        /// their current values. Otherwise position is applied as stored, and size only when
        /// positive. Example: FWidth 0 and FHeight 400 give Width 500 and Height 400.
        /// </summary>
        public void SetConfig(GlobalConfig config)
        {
            _config = config;
            if (_config != null)
            {
                if (_config.SettingsConfig.MaxStateForm)
                {
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    Left = _config.SettingsConfig.FLeft;
                    Top = _config.SettingsConfig.FTop;
                    if (_config.SettingsConfig.FWidth > 0)
                    {
                        Width = _config.SettingsConfig.FWidth;
                    }
                    if (_config.SettingsConfig.FHeight > 0)
                    {
                        Height = _config.SettingsConfig.FHeight;
                    }
                }
            }
        }

        /// <summary>
        /// When maximized, only the flag is updated, so the stored position and size keep their
        /// earlier values for the next restore. The whole GlobalConfig is written to its file, not
        /// just the settings-window section.
        /// </summary>
        void StoreConfig()
        {
            if (_config == null)
            {
                return;
            }
            if (WindowState == WindowState.Maximized)
            {
                _config.SettingsConfig.MaxStateForm = true;
            }
            else
            {
                _config.SettingsConfig.MaxStateForm = false;
                _config.SettingsConfig.FLeft = Left;
                _config.SettingsConfig.FTop = Top;
                _config.SettingsConfig.FWidth = Width;
                _config.SettingsConfig.FHeight = Height;
            }
            // FileMode.Create truncates an existing file when it opens, before serialization
            // begins.
            using (var writer = new FileStream(GlobalConfig.ConfigFileName, FileMode.Create))
            {
                var ser = new XmlSerializer(typeof(GlobalConfig));
                ser.Serialize(writer, _config);
            }
        }

        /// <summary>
        /// Stores the caller's object reference, so edits made in the window change that same
        /// SettingsModel before any save.
        /// </summary>
        public void SetSettings(SettingsModel settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Writes whatever Settings currently references to the relative settings.xml. The file is
        /// truncated on open, ahead of the serializer writing anything.
        /// </summary>
        void StoreSettings()
        {
            using (var writer = new FileStream(SettingsFileName, FileMode.Create))
            {
                var ser = new XmlSerializer(typeof(SettingsModel));
                ser.Serialize(writer, Settings);
            }
        }
    }
}
