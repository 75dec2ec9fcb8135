// Device stand-in for Xamarin.Essentials' Browser and BrowserLaunchMode, written from this app's
// callers: Browser.OpenAsync(url) and OpenAsync(url, BrowserLaunchMode.SystemPreferred) with string
// addresses (ScegliAzienda, HomePage, BookingConferma, ProfiloAzienda, BookingSelezioneMezzo and the
// FlyingBlue/MilleMiglia/Volare view-models). Opening is recorded in DeviceLog and printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        /// <summary>Opens an absolute address; a malformed one throws UriFormatException as on a phone.</summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));

            _ = new Uri(uri, UriKind.Absolute); // a relative or malformed address throws here
            DeviceLog.Record(new DeviceLogEntry("Browser.Open", uri, launchMode.ToString()));
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred
    }
}
