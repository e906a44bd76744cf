using System;
using System.Globalization;

namespace Cyrotor.Helpers
{
    public static class DateTimeUtils
    {
        private static readonly CultureInfo _enUS = new CultureInfo("en-US");

        /// <summary>
        /// The date part only, at midnight.
        /// </summary>
        public static DateTime DateFromDateTime(DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>
        /// Time of day to the minute; seconds are dropped so timesheet arithmetic stays in whole
        /// minutes.
        /// </summary>
        public static TimeSpan TimeFromDateTime(DateTime dateTime)
        {
            return new TimeSpan(dateTime.Hour, dateTime.Minute, 0);
        }

        /// <summary>
        /// The date of the first argument at the time of day of the second.
        /// </summary>
        public static DateTime DateFromDateAndTime(DateTime date, TimeSpan time)
        {
            return date.Date.Add(time);
        }

        /// <summary>
        /// For example "1:05 PM".
        /// </summary>
        public static string TimeTextInEN_US(DateTime dateTime)
        {
            return dateTime.ToString("h:mm tt", _enUS);
        }

        /// <summary>
        /// A time of day as text, for example "1:05 PM".
        /// </summary>
        public static string TimeSpanToTimeString(TimeSpan time)
        {
            return TimeTextInEN_US(DateTime.MinValue.Add(time));
        }
    }
}
