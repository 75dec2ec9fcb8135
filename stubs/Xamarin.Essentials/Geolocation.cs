// Device stand-in for Xamarin.Essentials' Geolocation, GeolocationRequest and Location, written
// from this app's callers (HomePage, BookingWhere, BookingConferma and ReportAutista view-models):
// GetLocationAsync() and GetLocationAsync(new GeolocationRequest { Timeout }), new Location(lat, lng),
// and Latitude, Longitude, Altitude, Speed, Timestamp. The position is PHONE_LOCATION ("lat,lng",
// read at each call; unset 45.4642,9.1900); "off" means location services are switched off.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest());

        /// <summary>The device's position now. A fix here is immediate, so it always comes within the timeout.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var setting = Environment.GetEnvironmentVariable("PHONE_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
                return Task.FromResult(new Location(45.4642, 9.1900));

            if (string.Equals(setting.Trim(), "off", StringComparison.OrdinalIgnoreCase))
                return Task.FromException<Location>(new FeatureNotEnabledException("Location services are not enabled on the device."));

            var parts = setting.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                throw new FormatException("PHONE_LOCATION must be \"lat,lng\" (e.g. 45.4642,9.1900) or \"off\", not \"" + setting + "\".");

            return Task.FromResult(new Location(latitude, longitude));
        }
    }

    public class GeolocationRequest
    {
        /// <summary>How long to wait for a fix.</summary>
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        /// <summary>A position taken now, with no altitude or speed.</summary>
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>Metres above sea level; null when the fix has none.</summary>
        public double? Altitude { get; set; }

        /// <summary>Metres per second; null when the fix has none.</summary>
        public double? Speed { get; set; }

        /// <summary>When the position was taken.</summary>
        public DateTimeOffset Timestamp { get; set; }
    }
}
