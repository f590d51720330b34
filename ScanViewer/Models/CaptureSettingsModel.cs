/*
 * Holds capture options as bindable properties: a speed value, one save flag per output format,
 * and a directory name. Defaults come from field initializers rather than setters, so building an
 * instance raises no events. Each setter stores the value and then notifies with the property's
 * own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScanViewer.Models
{
    public class CaptureSettingsModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        /// <summary>
        /// Speed starts at 1 and every save flag starts false, so a fresh instance requests no
        /// output format.
        /// </summary>
        private ushort _speed = 1;
        private bool _saveToBcp;
        private bool _saveToCcp;
        private bool _saveToLmc;
        private bool _saveToXyz;
        private bool _saveToPcd;
        /// <summary>
        /// A relative name with no directory part.
        /// </summary>
        private string _saveDir = "Contours";
        #endregion

        /// <summary>
        /// As a ushort, Speed accepts only 0 to 65535.
        /// </summary>
        public ushort Speed
        {
            get => _speed;
            set { _speed = value; OnPropertyChanged("Speed"); }
        }
        public bool SaveToBcp
        {
            get => _saveToBcp;
            set { _saveToBcp = value; OnPropertyChanged("SaveToBcp"); }
        }
        public bool SaveToCcp
        {
            get => _saveToCcp;
            set { _saveToCcp = value; OnPropertyChanged("SaveToCcp"); }
        }
        public bool SaveToLmc
        {
            get => _saveToLmc;
            set { _saveToLmc = value; OnPropertyChanged("SaveToLmc"); }
        }
        public bool SaveToXyz
        {
            get => _saveToXyz;
            set { _saveToXyz = value; OnPropertyChanged("SaveToXyz"); }
        }
        public bool SaveToPcd
        {
            get => _saveToPcd;
            set { _saveToPcd = value; OnPropertyChanged("SaveToPcd"); }
        }
        public string SaveDir
        {
            get => _saveDir;
            set { _saveDir = value; OnPropertyChanged("SaveDir"); }
        }
    }
}
