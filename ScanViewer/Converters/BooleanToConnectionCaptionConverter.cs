/*
 * Turns a bound boolean into a caption, "Disconnect" for true and "Connect" for false; only the
 * source-to-target direction is supported.
 */
using System.Globalization;
using System.Windows.Data;

namespace ScanViewer.Converters
{
    public class BooleanToConnectionCaptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct unboxing means a null or non-boolean value throws rather than yielding either
            // caption.
            if ((bool)value)
            {
                return "Disconnect";
            }
            return "Connect";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
