/*
 * Reads the install referrer once the connection to the install referrer service finishes setup,
 * then records it in Firebase Analytics. The caller builds the InstallReferrerClient and passes it
 * to the constructor together with a context and a looper. The client then calls
 * OnInstallReferrerSetupFinished with a response code. Only the Ok code leads to any work: the
 * referrer string is logged as an install_referrer event and the connection is closed.
 */
using Android.OS;
using Com.Android.Installreferrer.Api;
using Firebase.Analytics;
using System;
using Android.Content;
using Newtonsoft.Json;

namespace Melbetra.Droid.Listener
{
    public class MelbetraInstallReferrerStateListener : Java.Lang.Object, IInstallReferrerStateListener
    {

        /// <summary>
        /// Kept from construction so the callback can read the referrer and end the connection on
        /// the same client.
        /// </summary>
        InstallReferrerClient referrerClient;
        Looper mainLooper;
        Context applicationContext;

        public MelbetraInstallReferrerStateListener(Context applicationContext, InstallReferrerClient referrerClient, Looper looper)
        {
            this.applicationContext = applicationContext;
            this.referrerClient = referrerClient;
            this.mainLooper = looper;
        }

        /**
         * Не реализовано
         **/
        public void OnInstallReferrerServiceDisconnected() { }

        public void OnInstallReferrerSetupFinished(int responseCode)
        {
            switch (responseCode)
            {
                case InstallReferrerClient.InstallReferrerResponse.Ok:
                    ReferrerDetails response = null;
                    try
                    {
                        // Reading InstallReferrer can throw RemoteException, and in that case the
                        // method returns without logging anything.
                        response = referrerClient.InstallReferrer;
                    }
                    catch (RemoteException e) { return; }

                    String referrerUrl = response.InstallReferrer;

                    trackInstallReferrer(referrerUrl, mainLooper);

                    referrerClient.EndConnection();
                    break;
                case InstallReferrerClient.InstallReferrerResponse.ServiceUnavailable:
                case InstallReferrerClient.InstallReferrerResponse.FeatureNotSupported:
                    break;
                case InstallReferrerClient.InstallReferrerResponse.DeveloperError:
                    break;
                default:    //Для ответа API в будущем

                    break;
            }
        }
        private void trackInstallReferrer(String referrerUrl, Looper mainLooper)
        {
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(this.applicationContext);

            Bundle paramsAnalytics = new Bundle();
            paramsAnalytics.PutString("referrer", referrerUrl);
            firebaseAnalytics.LogEvent("install_referrer", paramsAnalytics);

        }
    }
}
