// Stand-in for Plugin.Connectivity (assembly Plugin.Connectivity), written from this app's callers:
// CrossConnectivity.Current.IsConnected (Oops, BookingWhere, NumberRegistration and
// RichiestaUtenteAziendale view-models). The phone is connected unless the host or a test sets
// IsConnected to false; each change is printed as a [network] line.
using System;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public sealed class ConnectivityImplementation
    {
        private volatile bool isConnected = true;

        /// <summary>Whether the phone has a network. The setter is not in the real library: the
        /// host and the tests use it to take the phone off line and back.</summary>
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (isConnected == value)
                    return;
                isConnected = value;
                Console.Out.WriteLine(value ? "[network] connected" : "[network] offline");
            }
        }
    }
}
