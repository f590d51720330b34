/*
 * Holds address, port, an angular range, and a combined text value written as "speed/resolution".
 * RotateSpeed and AngleResolution are not stored; each read re-splits that text and parses its
 * part. Setting FrequencyAnglePair notifies only its own name, so the two derived values raise no
 * events of their own. The class has no constructor, so every field starts at its type default,
 * with the strings null.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using ScanViewer.Interfaces;

namespace ScanViewer.Models
{
    public class ILSF13ParametersModel : IScannerParameter, INotifyPropertyChanged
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
        private short _startAngle;
        private short _stopAngle;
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
        public string FrequencyAnglePair
        {
            get => _frequencyAnglePair;
            set { _frequencyAnglePair = value; OnPropertyChanged("FrequencyAnglePair"); }
        }

        /// <summary>
        /// Splits on '/' with empty parts removed and parses the first part. "25/0.5" gives 25.
        /// "/0.5" leaves only "0.5", which fails integer parsing and gives 0. Null, empty,
        /// non-numeric or above-65535 text also gives 0.
        /// </summary>
        public ushort RotateSpeed
        {
            get
            {
                ushort result = 0;
                if (!string.IsNullOrEmpty(FrequencyAnglePair))
                {
                    var frequencyAnglePairArray = FrequencyAnglePair.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (frequencyAnglePairArray.Length > 0)
                    {
                        // This parse uses the current culture and integer styles, unlike the
                        // invariant parse below.
                        if (ushort.TryParse(frequencyAnglePairArray[0], out ushort parsedRotateSpeed))
                        {
                            result = parsedRotateSpeed;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Parses the second '/'-separated part with the invariant culture. "25/0.5" gives 0.5.
        /// "25" alone has no second part and gives 0, and any parts after the second are ignored.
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
                        // NumberStyles.Any allows a group separator, which is a comma in the
                        // invariant culture, so "25/0,5" yields 5 rather than 0.5.
                        if (double.TryParse(frequencyAnglePairArray[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedAngleResolution))
                        {
                            result = parsedAngleResolution;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// These angles are shorts, so they may be negative, within -32768 to 32767.
        /// </summary>
        public short StartAngle
        {
            get => _startAngle;
            set { _startAngle = value; OnPropertyChanged("StartAngle"); }
        }
        public short StopAngle
        {
            get => _stopAngle;
            set { _stopAngle = value; OnPropertyChanged("StopAngle"); }
        }
    }
}
