/*
 * Maps a bound boolean to a brush, OrangeRed for true and LightGreen for false; conversion runs
 * one way only.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ScanViewer.Converters
{
    public class BooleanToActionBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-boolean source throws instead of
            // falling back to either brush.
            if ((bool)value)
            {
                return Brushes.OrangeRed;
            }
            return Brushes.LightGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
