// Phone stand-in (stubs/Phone): what an Android renderer host gives Xamarin.Forms. Work for the
// main thread goes to the phone's main thread, timers tick on it, sizes are those of a phone
// screen, and the system resources are the plain ones.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly MainThread mainThread;

        public PlatformServices(MainThread mainThread) => this.mainThread = mainThread;

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whereas on Android the requested theme follows the device's
        /// night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => mainThread.Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }

        public Ticker CreateTicker() => new PhoneTicker(mainThread);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        /// <summary>
        /// Only prints the address here, whereas Android opens it by starting another app's
        /// activity.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[device] OpenUri {uri}");

        public void QuitApplication() => Console.WriteLine("[device] quit");

        /// <summary>No native view measures itself here: a view asks for what it requested, or nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));

        private sealed class PhoneTicker : Ticker
        {
            private readonly MainThread mainThread;
            private Timer timer;

            public PhoneTicker(MainThread mainThread) => this.mainThread = mainThread;

            /// <summary>
            /// Ticks every 16 ms from a thread-pool timer posted to the main thread, instead of
            /// following the display's frames as the Android ticker does.
            /// </summary>
            protected override void EnableTimer() =>
                timer = new Timer(_ => mainThread.Post(__ => SendSignals(), null), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    /// <summary>The app's private storage, where Xamarin.Forms keeps the images it downloads: a folder of the app-data folder.</summary>
    internal sealed class AppStore : IIsolatedStorageFile
    {
        private static string Root =>
            Path.Combine(Environment.GetEnvironmentVariable("PHONE_APPDATA") ?? Path.GetTempPath(), "store");

        private static string PathOf(string path) => Path.Combine(Root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(path)));
            return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }

    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo(double width, double height, double scale)
        {
            ScaledScreenSize = new Size(width, height);
            PixelScreenSize = new Size(width * scale, height * scale);
            ScalingFactor = scale;
        }

        public override Size PixelScreenSize { get; }

        public override Size ScaledScreenSize { get; }

        public override double ScalingFactor { get; }
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Gives an empty dictionary here, whereas on Android it holds the system styles such as
        /// the title and body text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
