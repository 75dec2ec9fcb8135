// Device stand-in for Xamarin.Essentials' exception types, written from this app's catch clauses:
// FeatureNotEnabledException and PermissionException (HomePage, BookingWhere view-models) and
// FeatureNotSupportedException (RichiestaUtenteAziendale view-model). Geolocation throws
// FeatureNotEnabledException when PHONE_LOCATION is "off"; nothing here throws the other two.
using System;

namespace Xamarin.Essentials
{
    /// <summary>The device has the feature but it is switched off (e.g. location services).</summary>
    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    /// <summary>The device does not have the feature at all.</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    /// <summary>The user has not granted the permission the call needs.</summary>
    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
