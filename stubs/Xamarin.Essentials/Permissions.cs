// Device stand-in for Xamarin.Essentials' Permissions and PermissionStatus, written from this app's
// callers: RequestAsync<LocationWhenInUse>() (HomePage, BookingWhere view-models) and
// CheckStatusAsync/RequestAsync<Camera>() (ScanQRInfo, RichiestaUtenteAziendale view-models),
// compared with Granted and Denied. This device has every permission the app asks for: Granted.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : new()
            => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : new()
            => Task.FromResult(PermissionStatus.Granted);

        /// <summary>Access to the position while the app is in use.</summary>
        public class LocationWhenInUse
        {
        }

        /// <summary>Access to the camera.</summary>
        public class Camera
        {
        }
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
