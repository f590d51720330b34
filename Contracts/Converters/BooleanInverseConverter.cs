/*
 * WPF binding converter that negates a bool in both directions, so ConvertBack does the same as
 * Convert; a null or non-bool value throws on the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Contracts.Converters
{
    public class BooleanInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
