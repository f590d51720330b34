/*
 * Carries one raw scanner point as three floats, Azimuth, Distance and Intensity, and raises
 * PropertyChanged with the property's name on every set, even when the value does not change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GLLib.Models
{
    /// <summary>
    /// Сырые данные с лазерного сканера для передачи информации о сырых данных с лазерного сканера 
    /// </summary>
    public class RawPointModel: INotifyPropertyChanged
    {
        #region Реализация INotifyPropertyChanged 

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, so each setter raises the event for
        /// itself.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Поля

        private float _azimuth;
        private float _distance;
        private float _intensity;

        #endregion

        #region Свойства

        /// <summary>
        /// GL sets this in degrees, converted from the frame angle in radians; Distance gets the
        /// range times 100, and Intensity gets the frame value or 255.
        /// </summary>
        public float Azimuth
        {
            get => _azimuth;
            set
            {
                _azimuth = value;
                OnPropertyChanged();
            }
        }

        public float Distance 
        {
            get => _distance;
            set
            {
                _distance = value;
                OnPropertyChanged();
            }
        }

        public float Intensity

        {
            get => _intensity;
            set
            {
                _intensity = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
