/*
 * Turns a bound boolean into a caption, "Stop Record" for true and "Start Record" for false; only
 * source-to-target conversion is supported.
 */
using System.Globalization;
using System.Windows.Data;

namespace ScanViewer.Converters
{
    public class BooleanToRecordCaptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-boolean value fails the unboxing cast and throws instead of producing
            // a caption.
            if ((bool)value)
            {
                return "Stop Record";
            }
            return "Start Record";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
