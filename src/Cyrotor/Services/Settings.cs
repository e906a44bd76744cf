using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Cyrotor.Services
{
    /// <summary>
    /// App settings kept in Application.Current.Properties. Values are only saved to the
    /// platform's store by Commit (or by the platform when the app sleeps).
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The stored value as T, or defaultValue when the key is missing. A value that comes back
        /// from the store as another type (a long for an int, a string for a TimeSpan) is
        /// converted.
        /// </summary>
        public static T GetValueOrDefault<T>(string key, T defaultValue)
        {
            object value;
            if (!Application.Current.Properties.TryGetValue(key, out value) || (value == null))
                return defaultValue;

            if (value is T)
                return (T)value;

            if (typeof(T) == typeof(TimeSpan))
            {
                if (value is string)
                    return (T)(object)TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
                return (T)(object)new TimeSpan(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (typeof(T) == typeof(DateTime))
            {
                if (value is string)
                    return (T)(object)DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (T)(object)new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void AddOrUpdateValue<T>(string key, T value, bool commit = false)
        {
            Application.Current.Properties[key] = value;

            if (commit)
                Commit();
        }

        /// <summary>
        /// DateTime.MinValue when the key is missing.
        /// </summary>
        public static DateTime GetDateValue(string key)
        {
            return GetValueOrDefault(key, DateTime.MinValue);
        }

        public static Task Commit()
        {
            return Application.Current.SavePropertiesAsync();
        }
    }
}
