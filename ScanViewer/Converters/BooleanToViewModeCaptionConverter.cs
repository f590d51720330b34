/*
 * Turns a bound boolean into a view caption, "3D" for true and "2D" for false; conversion works
 * only from source to target.
 */
using System.Globalization;
using System.Windows.Data;

namespace ScanViewer.Converters
{
    public class BooleanToViewModeCaptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-boolean value fails this unboxing cast and throws rather than
            // returning a caption.
            if ((bool)value)
            {
                return "3D";
            }
            return "2D";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
