/*
 * Plain data holder for one scan point, raising PropertyChanged after each property set so bound
 * views refresh. _3iT1Scanner fills Azimuth (degrees), Distance and Intensity from device points
 * and adds the results to a frame's RawPoints collection.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace _3iT1ScannerLib.Models
{
    public class RawPointModel : INotifyPropertyChanged
    {
        private byte _vAngle;
        private float _azimuth;
        private float _distance;
        private float _intensity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass the property name explicitly, so the CallerMemberName default is used
        /// only when this method is called without an argument from inside a member.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public byte VAngle
        {
            get => _vAngle;
            set
            {
                _vAngle = value;
                OnPropertyChanged(nameof(VAngle));
            }
        }

        public float Azimuth
        {
            get => _azimuth;
            set
            {
                _azimuth = value;
                OnPropertyChanged(nameof(Azimuth));
            }
        }

        public float Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                OnPropertyChanged(nameof(Distance));
            }
        }

        public float Intensity
        {
            get => _intensity;
            set
            {
                _intensity = value;
                OnPropertyChanged(nameof(Intensity));
            }
        }
    }
}
