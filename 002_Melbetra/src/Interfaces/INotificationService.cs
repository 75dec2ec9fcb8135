/*
 * Declares a void Register call and GetToken, which returns a string synchronously.
 */
using Melbetra.Models;

namespace Melbetra.Interfaces
{
    public interface INotificationService
    {
        void Register();
        string GetToken();

    }
}
