// Device stand-in for Xamarin.Essentials' VersionTracking, written from this app's caller
// (SyncPageViewModel reads CurrentVersion and CurrentBuild). The installed version is the
// program's own: "major.minor" of the entry assembly's version, and its build number.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        /// <summary>The version name, e.g. "1.0" for an entry assembly at 1.0.1.</summary>
        public static string CurrentVersion => AppVersion.ToString(2);

        /// <summary>The build number, e.g. "1" for an entry assembly at 1.0.1.</summary>
        public static string CurrentBuild => Math.Max(AppVersion.Build, 0).ToString();

        static Version AppVersion =>
            (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version ?? new Version(1, 0);
    }
}
