// Device stand-in for Xamarin.Essentials' DeviceInfo and DevicePlatform, written from this app's
// caller (HomePageViewModel compares DeviceInfo.Platform with DevicePlatform.iOS and .Android).
// The device is an Android phone.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public override string ToString() => name ?? string.Empty;
    }
}
