// Stand-in for Plugin.DeviceInfo (CrossDeviceInfo.Current): fixed answers describing the phone.
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android,
        iOS,
        WindowsPhone,
        Windows,
        WindowsTablet,
        SurfaceHub,
        Xbox,
        IoT,
        UWP,
        Unknown
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        string Manufacturer { get; }
        string DeviceName { get; }
        string Version { get; }
        Platform Platform { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new PhoneDeviceInfo();
    }

    public class PhoneDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Every property returns a fixed value in this stub, unlike the plugin, which reads them
        /// from the device it runs on.
        /// </summary>
        public string Id => "ixdavo-phone-0001";
        public string Model => "Ixdavo Phone";
        public string Manufacturer => "Ixdavo";
        public string DeviceName => "phone";
        public string Version => "9.0";
        public Platform Platform => Platform.Android;
    }
}
