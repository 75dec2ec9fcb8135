// Phone stand-in (stubs/Phone): does Android's and MainActivity's part. It sets up Xamarin.Forms'
// platform, registers the device services, sets the screen size and the device's OS, and starts the
// app as MainActivity does. It then plays the screen's part: it tells a page when it appears and
// disappears, loads the web views' pages, and lets the text screen and the tests act on what is
// shown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Melbetra;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class Phone : IDisposable
    {
        public const double ScreenWidth = 411;
        public const double ScreenHeight = 823;
        public const double ScaleFactor = 2.625;

        private Phone()
        {
            MainThread = new MainThread();
            MainThread.AfterWork += TrackShownPage;
        }

        public MainThread MainThread { get; }

        /// <summary>The application the phone runs.</summary>
        public Application Application { get; private set; }

        public App App => Application as App;

        /// <summary>The page on top of the screen: the current page of the top modal stack or of the main stack.</summary>
        public Page ShownPage { get; private set; }

        /// <summary>The pages that came on top, in order.</summary>
        public List<Page> History { get; } = new List<Page>();

        /// <summary>Raised on the main thread when another page comes on top.</summary>
        public event Action<Page> PageShown;

        /// <summary>Starts the app on a new phone, as MainActivity.OnCreate does.</summary>
        public static Phone Start() => Start(() =>
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(Globals.SyncfusionKey);
            App.DisplayScreenWidth = ScreenWidth;
            App.DisplayScreenHeight = ScreenHeight;
            App.DisplayScaleFactor = ScaleFactor;
            Globals.DeviceOs = "android";
            return new App(typeof(Phone).Assembly);
        });

        /// <summary>Starts on a new phone the application that the function makes, once the platform is set up.</summary>
        public static Phone Start(Func<Application> createApplication)
        {
            // A phone's locale names a region: the host's, else en-US, as Android's default.
            if (string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) || CultureInfo.CurrentCulture.IsNeutralCulture)
            {
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            }
            var phone = new Phone();
            phone.MainThread.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(phone.MainThread);
                Device.Info = new PhoneDeviceInfo(ScreenWidth, ScreenHeight, ScaleFactor);
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new[] { "Expander_Experimental" });
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                RxApp.MainThreadScheduler = new SynchronizationContextScheduler(phone.MainThread);

                phone.Application = createApplication();
                phone.Application.SendStart();
                return phone.Application;
            });
            return phone;
        }

        /// <summary>Runs the work on the main thread and waits for it.</summary>
        public void Run(Action work) => MainThread.Invoke(() => { work(); return true; });

        public T Run<T>(Func<T> work) => MainThread.Invoke(work);

        /// <summary>Waits until the condition, read on the main thread, holds.</summary>
        public bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (!Run(condition))
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Waits until a page of that type is shown and the app is idle.</summary>
        public TPage WaitForPage<TPage>(TimeSpan timeout) where TPage : Page
        {
            if (!WaitFor(() => ShownPage is TPage, timeout))
            {
                throw new TimeoutException($"{typeof(TPage).Name} was not shown; {ShownPage?.GetType().Name} is");
            }
            MainThread.WaitIdle(timeout);
            return (TPage)Run(() => ShownPage);
        }

        /// <summary>A notification tapped, handed to the app as MainActivity.HandleNotificationIntent does.</summary>
        public void Notify(string notificationType, string viaggioId = null, string redirectUrl = null)
        {
            Run(() =>
            {
                switch (notificationType)
                {
                    case null:
                    case "":
                        App.NavigateFromNotification(App.LandingPages.HomePage, string.Empty, string.Empty, string.Empty);
                        break;
                    case "redirect":
                        App.NavigateFromNotification(App.LandingPages.WebView, string.Empty, string.Empty, redirectUrl);
                        break;
                    case "marketplace":
                        App.NavigateFromNotification(App.LandingPages.Marketplace, viaggioId, string.Empty, string.Empty);
                        break;
                    case "tripdetail":
                        App.NavigateFromNotification(App.LandingPages.DettaglioViaggio, viaggioId, string.Empty, string.Empty);
                        break;
                    default:
                        App.NavigateFromNotification(App.LandingPages.HomePage, string.Empty, string.Empty, string.Empty);
                        break;
                }
            });
        }

        /// <summary>The hardware back button: the page may keep it, otherwise the top stack goes back.</summary>
        public void Back()
        {
            Run(() =>
            {
                Page main = Application.MainPage;
                Page top = main.Navigation.ModalStack.LastOrDefault() ?? main;
                if (!top.SendBackButtonPressed() && top != main)
                {
                    main.Navigation.PopModalAsync();
                }
            });
        }

        public void Dispose()
        {
            MainThread.Dispose();
        }

        /// <summary>The page on top: modal pages first, through navigation stacks.</summary>
        private static Page TopPage(Page page)
        {
            if (page == null)
            {
                return null;
            }
            Page top = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (top is NavigationPage navigation)
            {
                top = navigation.CurrentPage;
            }
            return top;
        }

        private void TrackShownPage()
        {
            Page shown = TopPage(Application?.MainPage);
            if (shown == ShownPage)
            {
                return;
            }
            Page old = ShownPage;
            ShownPage = shown;
            old?.SendDisappearing();
            if (shown != null)
            {
                History.Add(shown);
                WebViews.Load(shown);
                shown.SendAppearing();
                PageShown?.Invoke(shown);
            }
        }
    }
}
