/*
 * Backs the About window's position and size. SetConfig applies the AboutConfig section of a
 * shared GlobalConfig to bindable window properties. The closing command writes the current bounds
 * back into that section and rewrites config.xml. Each setter raises PropertyChanged with its own
 * name, so the bound window follows changes. If SetConfig is never given a config, the window
 * keeps its 183 by 346 default size and closing saves nothing.
 */
namespace ScanViewer.ViewModels
{
    using ScanViewer.Views;
    using System.ComponentModel;
    using System.IO;
    using System.Xml.Serialization;
    using static Contracts.Controls.Tool3D.ViewModels.Scene3DViewModel;
    using NLog;
    using Contracts.Controls.Tool3D.Views;
    using System.Windows;
    using Models;
    using Contracts;
    using Contracts.Commands;

    public class AboutViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each command here is created on first access and then cached. This one does nothing when
        /// run.
        /// </summary>
        private CommandHandler _windowCloseCommand;
        public CommandHandler WindowCloseCommand
        {
            get { return _windowCloseCommand ?? (_windowCloseCommand = new CommandHandler((p) => { }, null)); }
        }


        private CommandHandler _windowLoadedEvent;
        public CommandHandler WindowLoadedEvent
        {
            get { return _windowLoadedEvent ?? (_windowLoadedEvent = new CommandHandler((p) => { }, null)); }
        }

        private CommandHandler _windowRenderedEvent;
        public CommandHandler WindowRenderedEvent
        {
            get { return _windowRenderedEvent ?? (_windowRenderedEvent = new CommandHandler((p) => { }, null)); }
        }

        /// <summary>
        /// Closing is the only point where this window's bounds are persisted.
        /// </summary>
        private CommandHandler _windowClosingEvent;
        public CommandHandler WindowClosingEvent
        {
            get
            {
                return _windowClosingEvent ??
                    (_windowClosingEvent = new CommandHandler((p) =>
                    {
                        StoreConfig();
                    }, null));
            }
        }

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;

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
        /// These defaults are used until SetConfig overrides them, and also when the stored width
        /// or height is zero or negative.
        /// </summary>
        private int _width = 183;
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

        private int _height = 346;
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
        /// This is the caller's GlobalConfig object, and it is also written out by StoreConfig.
        /// </summary>
        private GlobalConfig _config;

        /// <summary>
        /// A maximised entry only sets WindowState, so Left, Top and the size keep their current
        /// values. A null config leaves everything at the defaults.
        /// </summary>
        public void SetConfig(GlobalConfig config)
        {
            _config = config;

            if (_config != null)
            {
                if (_config.AboutConfig.MaxStateForm)
                {
                    WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {

                    Left = _config.AboutConfig.FLeft;
                    Top = _config.AboutConfig.FTop;
                    // A stored FWidth of 0 keeps the default 183, so an unset entry does not
                    // collapse the window.
                    if (_config.AboutConfig.FWidth > 0)
                        Width = _config.AboutConfig.FWidth;
                    if (_config.AboutConfig.FHeight > 0)
                        Height = _config.AboutConfig.FHeight;
                }
            }
        }

        /// <summary>
        /// When the window is maximised, only the flag is written. The last normal bounds stay in
        /// AboutConfig for the next restore.
        /// </summary>
        private void StoreConfig()
        {
            if (_config == null)
                return;

            if (WindowState == System.Windows.WindowState.Maximized)
            {
                _config.AboutConfig.MaxStateForm = true;
            }
            else
            {
                _config.AboutConfig.MaxStateForm = false;
                _config.AboutConfig.FLeft = Left;
                _config.AboutConfig.FTop = Top;
                _config.AboutConfig.FWidth = Width;
                _config.AboutConfig.FHeight = Height;
            }

            // The whole GlobalConfig is serialised, including the other windows' sections held in
            // the same object.
            XmlSerializer ser = new XmlSerializer(typeof(GlobalConfig));

            // FileMode.Create truncates an existing file. The relative name resolves against the
            // process's current directory.
            using var writer = new FileStream(GlobalConfig.ConfigFileName, FileMode.Create);
            ser.Serialize(writer, _config);
        }

        public AboutViewModel()
        {

        }


    }
}
