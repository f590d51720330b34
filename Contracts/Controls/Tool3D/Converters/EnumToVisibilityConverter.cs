using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Contracts.Controls.Tool3D.Converters
{
    /// <summary>
    /// Shows an element for one enum value (a view mode, a scanner type): Visible when the
    /// bound value's name equals the parameter (e.g. "m3D"), Collapsed otherwise.
    /// </summary>
    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
