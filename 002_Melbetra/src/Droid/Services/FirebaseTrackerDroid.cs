/*
 * Android binding of IFirebaseTracker; both methods accept their argument and return without doing
 * anything.
 */
using Android.OS;
using Firebase.Analytics;
using Melbetra.Interfaces;

namespace Melbetra.Droid.Services
{
    [Nostromo.Dependency]
    public class FirebaseTrackerDroid : IFirebaseTracker
    {
        public void SendEvent(string evento)
        {
        }

        public void SendPaymentEvent(string paymentType)
        {
        }
    }
}
