/*
 * Picks one of two settable colours for a bool; TrueValue defaults to blue and FalseValue to
 * black.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cyrotor.Converters
{
    /// <summary>
    /// True gives TrueValue, anything else FalseValue.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueValue { get; set; } = Color.Blue;

        public Color FalseValue { get; set; } = Color.Black;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value is bool) && (bool)value) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only for a Color equal to TrueValue; FalseValue, any other colour or a
            // non-Color value gives false.
            return (value is Color) && ((Color)value == TrueValue);
        }
    }
}
