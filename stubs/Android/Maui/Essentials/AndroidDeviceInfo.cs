// Stand-in for MAUI's Android DeviceInfo (and Vibration): the stand-in phone of Android.StandIn.AndroidHost.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidDeviceInfo : IDeviceInfo, IVibration
    {
        public string Model => Android.StandIn.AndroidHost.Model;
        public string Manufacturer => Android.StandIn.AndroidHost.Manufacturer;
        public string Name => Android.StandIn.AndroidHost.Model;
        public string VersionString => Android.StandIn.AndroidHost.Release;
        public Version Version => new Version(int.Parse(Android.StandIn.AndroidHost.Release), 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;

        public bool IsSupported => true;
        /// <summary>
        /// Vibration does nothing here, while MAUI's Android build drives the device's vibrator.
        /// </summary>
        public void Vibrate() { }
        public void Vibrate(TimeSpan duration) { }
        public void Cancel() { }
    }
}
