/*
 * Root of the saved settings: a list of scanner entries plus capture options. SettingsViewModel
 * serializes and writes this object with XmlSerializer, which needs the public parameterless
 * constructor. The constructor fills both properties, so a fresh instance never has null members.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScanViewer.Models
{
    public class SettingsModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private ObservableCollection<ScannerSettingsModel> _scanners;
        private CaptureSettingsModel _captureSettings;
        #endregion

        /// <summary>
        /// Adding or removing entries raises CollectionChanged on the collection itself. Replacing
        /// the whole collection raises PropertyChanged "Scanners" here.
        /// </summary>
        public ObservableCollection<ScannerSettingsModel> Scanners
        {
            get => _scanners;
            set { _scanners = value; OnPropertyChanged("Scanners"); }
        }
        public CaptureSettingsModel CaptureSettings
        {
            get => _captureSettings;
            set { _captureSettings = value; OnPropertyChanged("CaptureSettings"); }
        }

        public SettingsModel()
        {
            // Built empty here so callers can add entries without first checking for null.
            Scanners = new ObservableCollection<ScannerSettingsModel>();
            CaptureSettings = new CaptureSettingsModel();
        }
    }
}
