/*
 * Inverts a boolean in both directions; any non-bool input, including null, counts as false and
 * therefore yields true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cyrotor.Converters
{
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((value is bool) && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((value is bool) && (bool)value);
        }
    }
}
