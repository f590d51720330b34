/*
 * Describes one configured scanner entry: its type, a display name and a nested network-parameter
 * object. Each entry owns its own NetworkParametersModel, created in the constructor. Edits inside
 * that nested object notify on the nested object, while this class notifies only when the whole
 * reference is replaced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScanViewer.Models
{
    public class ScannerSettingsModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private ScannerType _scannerType;
        private string _name = string.Empty;
        /// <summary>
        /// Starts empty and is filled by the constructor, so a newly built entry never has a null
        /// network object.
        /// </summary>
        private NetworkParametersModel _networkParameters;
        #endregion
        public ScannerType ScannerType
        {
            get => _scannerType;
            set { _scannerType = value; OnPropertyChanged("ScannerType"); }
        }

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged("Name"); }
        }
        public NetworkParametersModel NetworkParameters
        {
            get => _networkParameters;
            set { _networkParameters = value; OnPropertyChanged("NetworkParameters"); }
        }

        public ScannerSettingsModel()
        {
            // A new entry starts as XTL302 named "Scanner"; the add command in SettingsViewModel
            // relies on these values.
            ScannerType = ScannerType.XTL302;
            Name = "Scanner";
            NetworkParameters = new NetworkParametersModel();
        }
    }
}
