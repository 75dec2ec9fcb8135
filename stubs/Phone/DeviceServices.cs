// Phone stand-in (stubs/Phone): the device services that the app's Android project implements
// (src/Droid/Services), registered the same way, through Nostromo's [Dependency].
using System;
using Melbetra.Interfaces;

namespace Phone
{
    /// <summary>The soft keyboard: there is none to hide on the text screen.</summary>
    [Nostromo.Dependency]
    public class KeyboardHelper : IKeyboardHelper
    {
        public void DismissKeyboard()
        {
        }
    }

    /// <summary>Push registration: the phone's push token, made once a run, stands in for the one the push service gives.</summary>
    [Nostromo.Dependency]
    public class NotificationService : INotificationService
    {
        private static readonly string token = Guid.NewGuid().ToString("N");

        public string GetToken() => token;

        public void Register()
        {
        }
    }

    /// <summary>Analytics: the Android app sends nothing either.</summary>
    [Nostromo.Dependency]
    public class FirebaseTracker : IFirebaseTracker
    {
        public void SendEvent(string evento)
        {
        }

        public void SendPaymentEvent(string paymentType)
        {
        }
    }
}
