// Stand-in for the device's GPS (the Plugin.Geolocator package is not served): only the members
// that Cyrotor/Services/GeoService.cs calls. The position comes from the environment variable
// GEOLOCATOR_POSITION ("latitude,longitude"); without it there is no fix, as on a phone without one.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) { Error = error; }
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        Task<Position> GetPositionAsync(TimeSpan timeout);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new EnvironmentGeolocator();
    }

    /// <summary>The device stand-in: reads its fix from GEOLOCATOR_POSITION.</summary>
    internal class EnvironmentGeolocator : IGeolocator
    {
        private System.Threading.Timer _timer;

        public bool IsListening => _timer != null;
        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        private static Position ReadFix()
        {
            var text = Environment.GetEnvironmentVariable("GEOLOCATOR_POSITION");
            var parts = (text ?? "").Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return null;
            return new Position { Latitude = lat, Longitude = lon, Timestamp = DateTimeOffset.Now };
        }

        /// <summary>
        /// The timeout is ignored and the fix is read at once, while the plugin's device
        /// implementations wait up to the timeout for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan timeout) => Task.FromResult(ReadFix());

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            _timer?.Dispose();
            // minimumDistance is ignored and every tick reports, while the plugin passes the
            // distance on to the device so that smaller moves are not reported.
            _timer = new System.Threading.Timer(_ => Report(), null, minimumTime, minimumTime);
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            _timer?.Dispose();
            _timer = null;
            return Task.FromResult(true);
        }

        private void Report()
        {
            var fix = ReadFix();
            if (fix != null)
                PositionChanged?.Invoke(this, new PositionEventArgs(fix));
            else
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
        }
    }
}
