/*
 * Declares one async call that takes a registration id, a NotificationPlatform and an optional
 * installation id that defaults to null.
 */
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
     
    public interface INotificationRegister
    {
        Task RegisterDeviceOnServer(string regId, NotificationPlatform np, string installationID = null);
    }
}
