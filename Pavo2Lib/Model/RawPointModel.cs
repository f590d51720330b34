/*
 * A bindable polar scan point. Each setter stores its value and raises PropertyChanged with its
 * own property name, which CallerMemberName supplies to OnPropertyChanged. The Pavo2 frame loop
 * fills the azimuth in degrees after its 90 degree shift, the converted distance, and the halved
 * intensity.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pavo2Lib.Model
{
    /// <summary>
    /// Модель точки сканера
    /// </summary>
    public class RawPointModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Вызов события OnPropertyChanged
        /// </summary>
        /// <param name="name">Имя свойства</param>
        public void OnPropertyChanged([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Азимут
        /// </summary>
        private float _azimuth;

        /// <summary>
        /// Дальность
        /// </summary>
        private float _distance;

        /// <summary>
        /// Интенсивность
        /// </summary>
        private float _intensity;
        
        /// <summary>
        /// No equality check, so assigning the same value still raises the event.
        /// </summary>
        public float Azimuth
        {
            get => this._azimuth;
            set
            {
                this._azimuth = value;
                OnPropertyChanged();
            }
        }

        public float Distance
        {
            get => this._distance;
            set
            {
                this._distance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the value from before the 255 cap that the frame loop applies to the Cartesian
        /// copy.
        /// </summary>
        public float Intensity
        {
            get => this._intensity;
            set
            {
                this._intensity = value;
                OnPropertyChanged();
            }
        }
    }
}
