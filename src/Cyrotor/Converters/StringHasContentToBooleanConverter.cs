using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cyrotor.Converters
{
    /// <summary>
    /// True when the value is a string with something other than white space.
    /// </summary>
    public class StringHasContentToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
