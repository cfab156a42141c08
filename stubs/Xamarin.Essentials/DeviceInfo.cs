// Stand-in for Xamarin.Essentials.DeviceInfo and DevicePlatform: the device is an Android one.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        private DevicePlatform(string devicePlatform) => _devicePlatform = devicePlatform;

        public bool Equals(DevicePlatform other) => string.Equals(_devicePlatform, other._devicePlatform);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _devicePlatform?.GetHashCode() ?? 0;

        public override string ToString() => _devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
