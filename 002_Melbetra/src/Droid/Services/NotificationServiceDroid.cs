/*
 * GetToken waits synchronously for the Firebase messaging token and returns its text, or null if
 * anything throws. Register does nothing.
 */
using Android.Runtime;
using Firebase.Messaging;
using Melbetra.Interfaces;
using System;

namespace Melbetra.Droid.Services
{
    [Nostromo.Dependency]
    public class NotificationServiceDroid : INotificationService
    {
        public string GetToken()
        {
            try
            {
                string token = FirebaseMessaging.Instance.GetToken().Result.ToString();
                return token;
            } catch (Exception) { return null;  }
        }

        public void Register()
        {
        }
    }
}
