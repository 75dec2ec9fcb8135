/*
 * Starts the Android side of a Xamarin.Forms app. It pins the font scale, initializes the UI and
 * scanner libraries, stores display size, density and device identity in shared App and Globals
 * state, and initializes Firebase if needed before loading the Forms App. Notification extras on
 * the launch intent, or on any later intent delivered to the running instance, are turned into
 * navigation to a landing page. A separate path builds an install referrer client and hands the
 * connection result to a listener.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Autofac;
using Com.Android.Installreferrer.Api;
using FFImageLoading.Forms.Platform;
using Firebase;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms.Android;
using Java.Util.Concurrent;
using Melbetra.Core.Models;
using Melbetra.Core.Services.Location.CrossMobile;
using Melbetra.Core.Shared;
using Melbetra.Core.Views;
using Melbetra.Droid.Helper;
using Melbetra.Droid.Listener;
using Newtonsoft.Json;
using Rg.Plugins.Popup;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Melbetra.Droid
{
    /// <summary>
    /// SingleTask makes a notification tap on a running app arrive at OnNewIntent instead of
    /// creating a second activity. The listed config changes do not recreate the activity.
    /// </summary>
    [Activity(Label = "LiMO", Icon = "@mipmap/icon", Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        readonly string PrefKey = "checkedInstallReferrer";
        /// <summary>
        /// A single-thread executor runs submitted tasks one at a time, in submission order.
        /// </summary>
        readonly IExecutorService backgroundExecutor = Executors.NewSingleThreadExecutor();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Runs before base.OnCreate so views inflated afterwards use the pinned font scale.
            initFontScale();

            // Both layout resources are set before base.OnCreate so the AppCompat base uses them
            // for tabs and the toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            SyncfusionLicenseProvider.RegisterLicense(Globals.SyncfusionKey);

            base.OnCreate(savedInstanceState);
            Popup.Init(this);
            Xamarin.Forms.Forms.SetFlags(new string[] { "Expander_Experimental" });
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            UserDialogs.Init(() => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
            CachedImageRenderer.Init(null);
            CachedImageRenderer.InitImageViewHandler();
            UserDialogs.Init(this);
            // Converts pixels to density-independent units. For example, 1080 px at density 2.625
            // gives about 411.4.
            App.DisplayScreenWidth = (double)Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            App.DisplayScreenHeight = (double)Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;

            App.DisplayScaleFactor = Resources.DisplayMetrics.Density;

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);

            Globals.AppKey = AppHashKeyHelper.GetAppHashKey(this);
            Globals.DeviceOs = "android";

            Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                AndroidBug5497WorkaroundForXamarinAndroid.assistActivity(this, WindowManager);
            }

            // Skips initialization when a Firebase app is already registered for this context, so
            // a default app is not created twice.
            if (FirebaseApp.GetApps(this).Count == 0)
            {
                var app = FirebaseApp.InitializeApp(this);
            }
            // Runs after every static value above is set, so the App constructor can read Globals
            // and the display measurements.
            LoadApplication(new App(typeof(MainActivity).Assembly));
            // Covers a cold start caused by tapping a notification.
            HandleNotificationIntent(Intent);
        }

        /// <summary>
        /// Passes permission results to Xamarin.Essentials first so its pending permission requests
        /// can complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Intents without extras cause no navigation. If extras exist but notificationType is
        /// blank, the app goes to HomePage. viaID, notificationSrc, redirectUrl and
        /// notificationType hold JSON strings, so an extra of "\"marketplace\"" becomes
        /// marketplace. The type extra is read raw. Any exception, such as malformed JSON or
        /// Application.Current not being App, is swallowed and no navigation happens.
        /// </summary>
        private void HandleNotificationIntent(Intent intent)
        {
            try
            {
                string type = null;
                string viaId = null;
                string redirectUrl = null;
                string notificationSrc = null;
                string notificationType = null;
                if (null != intent.Extras)
                {
                    if (intent.Extras.ContainsKey("viaID"))
                    {
                        viaId = JsonConvert.DeserializeObject<string>(intent.GetStringExtra("viaID"));
                    }
                    if (intent.Extras.ContainsKey("type"))
                    {
                        type = intent.GetStringExtra("type");
                    }
                    if (intent.Extras.ContainsKey("notificationSrc"))
                    {
                        notificationSrc = JsonConvert.DeserializeObject<string>(intent.GetStringExtra("notificationSrc"));
                    }
                    if (intent.Extras.ContainsKey("redirectUrl"))
                    {
                        redirectUrl = JsonConvert.DeserializeObject<string>(intent.GetStringExtra("redirectUrl"));
                    }
                    if (intent.Extras.ContainsKey("notificationType"))
                    {
                        notificationType = JsonConvert.DeserializeObject<string>(intent.GetStringExtra("notificationType"));

                    }
                    if (!string.IsNullOrWhiteSpace(notificationType))
                    {
                        // "generic" and any unrecognized value both go to HomePage. Only
                        // "redirect" passes the URL, and only marketplace and tripdetail pass
                        // viaId.
                        switch (notificationType)
                        {
                            case "redirect":
                                ((App)Xamarin.Forms.Application.Current).NavigateFromNotification(App.LandingPages.WebView, string.Empty, string.Empty, redirectUrl);
                                break;
                            case "marketplace":
                                ((App)Xamarin.Forms.Application.Current).NavigateFromNotification(App.LandingPages.Marketplace, viaId, notificationSrc, string.Empty);
                                break;
                            case "tripdetail":
                                ((App)Xamarin.Forms.Application.Current).NavigateFromNotification(App.LandingPages.DettaglioViaggio, viaId, string.Empty, string.Empty);
                                break;
                            case "generic":
                            default:
                                ((App)Xamarin.Forms.Application.Current).NavigateFromNotification(App.LandingPages.HomePage, string.Empty, string.Empty, string.Empty);
                                break;
                        }
                    }
                    else
                    {
                        ((App)Xamarin.Forms.Application.Current).NavigateFromNotification(App.LandingPages.HomePage, string.Empty, string.Empty, string.Empty);
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replaces the stored Intent, so only the newer notification's extras are used.
            Intent = intent;
            HandleNotificationIntent(Intent);
        }
        /// <summary>
        /// Keeps the system font-size setting from enlarging text by forcing the scale to 1.
        /// </summary>
        void initFontScale() // Set Font Scale
        {
            Android.Content.Res.Configuration configuration = Resources.Configuration;
            configuration.FontScale = 1; //0.85 small size, 1 normal size,1,15 big size
            DisplayMetrics metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            // With scale 1 this equals the display density. For example, density 3 gives a
            // ScaledDensity of 3.
            metrics.ScaledDensity = configuration.FontScale * metrics.Density;
            BaseContext.ApplicationContext.CreateConfigurationContext(configuration);
            // Copies the computed metrics into the base context's resources so later text
            // measurement uses the unscaled density.
            BaseContext.Resources.DisplayMetrics.SetTo(metrics);

        }

        /// <summary>
        /// Builds the referrer client and starts its asynchronous connection.
        /// </summary>
        private void checkInstallReferrer()
        {
            var referrerClient = InstallReferrerClient.NewBuilder(this).Build();
            getInstallReferrerFromClient(referrerClient);
            return;
        }

        private void getInstallReferrerFromClient(InstallReferrerClient referrerClient)
        {
            // The listener receives the application context, the client and the main looper. The
            // connection result is reported to the listener, not returned here.
            referrerClient.StartConnection(new MelbetraInstallReferrerStateListener(this.ApplicationContext, referrerClient, this.MainLooper));
        }

    }
}
