/*
 * Resolves the platform's SMS retriever listener through the Xamarin.Forms DependencyService and
 * starts it, doing nothing when none resolves.
 */
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Melbetra.Services
{
    public static class CommonServices
    {
        public static void ListenToSmsRetriever()
        {
            var listenToSmsRetriever = DependencyService.Get<IListenToSmsRetriever>();
            listenToSmsRetriever?.ListenToSmsRetriever();
        }

    }
}
