/*
 * Maps status text to a display colour through a static switch that both code and bindings can
 * use. Matching is exact and case-sensitive, so "completed" or null falls to black.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cyrotor.Converters
{
    /// <summary>
    /// Colour for a job report / route stop status text. Unknown texts are black.
    /// </summary>
    public class StatusToColorConverter : IValueConverter
    {
        public static Color ConvertStatusText2Color(string status)
        {
            // Each key must equal the status string exactly; a status with no case here shows as
            // black.
            switch (status)
            {
                case "Pending":
                    return Color.Gray;
                case "Open":
                    return Color.DarkSlateBlue;
                case "Partial":
                    return Color.DarkOrange;
                case "In-Process":
                    return Color.Blue;
                case "Completed":
                    return Color.Green;
                case "Skipped":
                    return Color.Red;
                case "Accepted":
                    return Color.Purple;
                default:
                    return Color.Black;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast turns a non-string value into null, and the switch maps null to black.
            return ConvertStatusText2Color(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting a colour back throws.
            throw new NotSupportedException();
        }
    }
}
