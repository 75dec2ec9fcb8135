/*
 * Keeps an installation id and a registration id as strings, each with its own save, get and
 * delete; save and delete return bool.
 */
namespace Melbetra.Interfaces
{
    public interface INotificationPersistence
    {
        bool SaveInstallationId(string installationId);
        string GetInstallationId();
        bool DeleteInstallationId();
        bool SaveRegistrationId(string registrationId);
        string GetRegistrationId();
        bool DeleteRegistrationId();
    }
}
