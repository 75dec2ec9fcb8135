// Device stand-in for Xamarin.Essentials' PhoneDialer, written from the call the app's base
// view-model makes (PhoneDialer.Open(number) behind MakeCall / MakeCallToMelbetra). The dialer
// opening with the number is recorded in DeviceLog and printed.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        /// <summary>Opens the dialer on a number; an empty number throws ArgumentNullException.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number), "There is no number to call.");

            DeviceLog.Record(new DeviceLogEntry("PhoneDialer.Open", number.Trim()));
        }
    }
}
