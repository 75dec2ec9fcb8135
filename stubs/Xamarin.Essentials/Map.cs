// Device stand-in for Xamarin.Essentials' Map, MapLaunchOptions and NavigationMode, written from
// this app's caller (BookingConfermaViewModel: Map.OpenAsync(lat, lng, new MapLaunchOptions
// { NavigationMode = NavigationMode.Driving })). Opening the map is recorded in DeviceLog and printed.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Map
    {
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var position = latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
            DeviceLog.Record(new DeviceLogEntry("Map.Open", position, options.NavigationMode.ToString()));
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public enum NavigationMode
    {
        Driving
    }
}
