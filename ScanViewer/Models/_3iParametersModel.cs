using System.ComponentModel;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    /// <summary>
    /// Parameters for the _3i scanner type; only a rotation speed is kept.
    /// </summary>
    public class _3iParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private ushort _rotateSpeed;
        #endregion

        public ushort RotateSpeed
        {
            get => _rotateSpeed;
            set { _rotateSpeed = value; OnPropertyChanged("RotateSpeed"); }
        }

        #region Constructor
        public _3iParametersModel()
        {
            // Default rotation speed for a newly created instance.
            RotateSpeed = 30;
        }
        #endregion

    }
}
