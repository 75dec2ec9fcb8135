/*
 * Receives Firebase Cloud Messaging data messages and turns each one into a local notification
 * that opens MainActivity. OnMessageReceived copies six optional keys from the message data,
 * leaving any missing one null, and hands them to NewTravelNotification. That method packs them as
 * intent extras, builds a big-text notification and posts it. On API 26 and later the channel is
 * created before posting, while older versions post without a channel. A second service handles
 * the instance-ID token refresh event.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using Firebase.Iid;
using Firebase.Messaging;
using Newtonsoft.Json;
using System;

namespace Melbetra.Droid.Services
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseRegistrationService : FirebaseInstanceIdService
    {
        const string TAG = "FirebaseRegistrationService";

        public override void OnTokenRefresh()
        {
            string newToken = FirebaseInstanceId.Instance.Token;
        }
    }
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            string messagesend = null;
            // Each key is read only if present, so a payload that lacks it leaves the variable
            // null.
            if (message.Data.ContainsKey("message"))
            {
                messagesend = message.Data["message"];
            }

            string titlesend = null;
            if (message.Data.ContainsKey("title"))
            {
                titlesend = message.Data["title"];
            }

            string viaIDsend = null;
            if (message.Data.ContainsKey("viaID"))
            {
                viaIDsend = message.Data["viaID"];
            }

            string notificationSrc = null;
            if(message.Data.ContainsKey("notificationSrc"))
            {
                notificationSrc = message.Data["notificationSrc"];
            }

            string redirectUrl = null;
            // The incoming key is all lowercase (redirecturl), while the extra written later is
            // named redirectUrl.
            if(message.Data.ContainsKey("redirecturl"))
            {
                redirectUrl = message.Data["redirecturl"];
            }

            string notificationType = null;
            if(message.Data.ContainsKey("notificationType"))
            {
                notificationType = message.Data["notificationType"];
            }

            NewTravelNotification(messagesend, titlesend, viaIDsend, notificationSrc, redirectUrl, notificationType);
        }

        public void NewTravelNotification(string message, string title, string viaID, string notificationSrc, string redirectUrl, string notificationType)
        {
            try
            {
                Intent resultIntent = new Intent(this, typeof(MainActivity));
                // The title goes in raw under the key type, unlike the JSON-encoded extras below.
                resultIntent.PutExtra("type", title);
                // These values are stored as JSON text, so the reader must deserialize them: the
                // string 42 is stored as "42" with its quotes, and a null value as the four
                // letters null.
                resultIntent.PutExtra("viaID", JsonConvert.SerializeObject(viaID));
                resultIntent.PutExtra("message", JsonConvert.SerializeObject(message));
                resultIntent.PutExtra("redirectUrl", JsonConvert.SerializeObject(redirectUrl));
                resultIntent.PutExtra("notificationType", JsonConvert.SerializeObject(notificationType));
                // notificationSrc is the only extra left out when null or empty, so readers must
                // handle its absence rather than the text null.
                if (!String.IsNullOrEmpty(notificationSrc))
                {
                    resultIntent.PutExtra("notificationSrc", JsonConvert.SerializeObject(notificationSrc));
                }

                // The same id names the builder's channel and, on API 26 and later, the channel
                // created below.
                string channel_id = "Attenzione";

                NotificationCompat.Builder notificationBuilder =
                    new NotificationCompat.Builder(Android.App.Application.Context, channel_id);

                NotificationCompat.BigTextStyle notificationStyle = new NotificationCompat.BigTextStyle();
                notificationStyle.BigText(message);
                notificationStyle.SetSummaryText(title);

                // Notification channels exist from API 26, and on those versions a notification
                // posted to a channel that was never created is not shown.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    string channel_name = "Attenzione";
                    NotificationImportance notificationImportance = NotificationImportance.High;
                    NotificationChannel chan1 = new NotificationChannel(channel_id, channel_name, notificationImportance);
                    chan1.EnableVibration(true);
                    chan1.LockscreenVisibility = NotificationVisibility.Public;
                    NotificationManager manager = (NotificationManager)GetSystemService(Context.NotificationService);
                    // Runs on every message, but creating a channel whose id already exists does
                    // not duplicate it.
                    manager.CreateNotificationChannel(chan1);

                    // A new random request code keeps each PendingIntent separate. Android matches
                    // pending intents by request code and intent while ignoring extras, so a fixed
                    // code could hand back one whose extras belong to an earlier message. OneShot
                    // lets the intent fire once, and Immutable is set only in this branch.
                    Notification notification = notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, new Random().Next(), resultIntent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable))
                    .SetSmallIcon(Resource.Drawable.ic_stat_ic_notification)
                    .SetTicker(title)
                    .SetContentTitle(title)
                    .SetStyle(notificationStyle)
                    .SetChannelId(channel_id)
                    .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification)).SetAutoCancel(true).Build();
                    // A random id keeps earlier notifications on screen, since posting with an id
                    // already shown replaces that notification.
                    manager.Notify(new Random().Next(), notification);
                }
                else
                {
                    NotificationManager notificationManager = this.GetSystemService(Context.NotificationService) as NotificationManager;
                    // Builds the same notification as above, but without a channel id or the
                    // Immutable flag.
                    Notification notification = notificationBuilder.SetContentIntent(PendingIntent.GetActivity(this, new Random().Next(), resultIntent, PendingIntentFlags.OneShot))
                    .SetSmallIcon(Resource.Drawable.ic_stat_ic_notification)
                    .SetTicker(title)
                    .SetContentTitle(title)
                    .SetStyle(notificationStyle)
                    .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                    .SetAutoCancel(true)
                    .Build();
                    notificationManager.Notify(new Random().Next(), notification);
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
