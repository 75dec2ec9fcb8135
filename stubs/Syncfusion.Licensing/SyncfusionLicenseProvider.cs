// Stand-in for Syncfusion's SyncfusionLicenseProvider (assembly Syncfusion.Licensing), written from this app's callers.
// It refuses every key: no key is checked, none is accepted, and no licence is ever registered.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static bool registered;

        /// <summary>False: this stand-in never registers a licence.</summary>
        public static bool IsRegistered => registered;

        public static void RegisterLicense(string licenseKey)
        {
            registered = false;
            Console.WriteLine("[licence] Syncfusion licence key refused");
        }
    }
}
