using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    /// <summary>
    /// SickLMC5xx parameters. As with ILSF13, speed and resolution are derived from
    /// FrequencyAnglePair.
    /// </summary>
    public class SickLMC5xxParametersModel : IScannerParameter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Properties
        private string _ip;
        private ushort _port;
        private string _frequencyAnglePair;
        private int _startAngle;
        private int _stopAngle;
        #endregion

        public string Ip
        {
            get => _ip;
            set { _ip = value; OnPropertyChanged("Ip"); }
        }
        public ushort Port
        {
            get => _port;
            set { _port = value; OnPropertyChanged("Port"); }
        }
        /// <summary>
        /// "speed/resolution" text. Setting it does not notify the derived RotateSpeed and
        /// AngleResolution properties.
        /// </summary>
        public string FrequencyAnglePair
        {
            get => _frequencyAnglePair;
            set { _frequencyAnglePair = value; OnPropertyChanged("FrequencyAnglePair"); }
        }

        /// <summary>
        /// First '/'-separated field parsed as uint, for example "50/0.5" gives 50. It falls back
        /// to 0 on empty or bad text.
        /// </summary>
        public uint RotateSpeed
        {
            get
            {
                uint result = 0;
                if (!string.IsNullOrEmpty(FrequencyAnglePair))
                {
                    var frequencyAnglePairArray = FrequencyAnglePair.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (frequencyAnglePairArray.Length > 0)
                    {
                        if (uint.TryParse(frequencyAnglePairArray[0], out uint parsedRotateSpeed))
                        {
                            result = parsedRotateSpeed;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Second field parsed with the invariant culture, for example "50/0.5" gives 0.5. It is 0
        /// if the field is absent or unparsable.
        /// </summary>
        public double AngleResolution
        {
            get
            {
                double result = 0.0;
                if (!string.IsNullOrEmpty(FrequencyAnglePair))
                {
                    var frequencyAnglePairArray = FrequencyAnglePair.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (frequencyAnglePairArray.Length > 1)
                    {
                        if (double.TryParse(frequencyAnglePairArray[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedAngleResolution))
                        {
                            result = parsedAngleResolution;
                        }
                    }
                }
                return result;
            }
        }

        public int StartAngle
        {
            get => _startAngle;
            set { _startAngle = value; OnPropertyChanged("StartAngle"); }
        }
        public int StopAngle
        {
            get => _stopAngle;
            set { _stopAngle = value; OnPropertyChanged("StopAngle"); }
        }
    }
}
