/*
 * Provides a single, lazily created IDevice for Android that reports the platform, the orientation
 * and the display metrics, and logs the device's build and screen details once, when it is first
 * created.
 */
using SharedCommonUtilities;
using Android.Util;
using CymeNia.Logging;

namespace BelneNor.Droid.PlatformDependencies.DeviceInformation
{
    public class CurrentDevice : IDevice
    {
        private static IDevice _device;

        /// <summary>
        /// Protected, so instances come from the Device property, which caches the one it builds.
        /// </summary>
        protected CurrentDevice()
        {
            Display = new Display();
        }

        public PlatformType Platform
        {
            get { return PlatformType.Android; }
        }

        public bool IsPortraitOrientation
        {
            // If Resources or Configuration is null, the comparison is against null and yields
            // false, so an unknown orientation reads as not portrait.
            get { return global::Android.App.Application.Context.Resources?.Configuration?.Orientation == global::Android.Content.Res.Orientation.Portrait; }
        }

        public IDisplay Display
        {
            get;
        }

        public bool IsDroid()
        {
            return true;
        }

        public bool IsiOS()
        {
            return false;
        }

        public static IDevice Device
        {
            get
            {
                // Later calls return the cached instance, so the log line below is written only on
                // the first access.
                if (_device != null)
                    return _device;

                _device = new CurrentDevice();
                ProxyLogger.Instance.Info(typeof(CurrentDevice), $"Brand: {(global::Android.OS.Build.Brand)}, Model: {(global::Android.OS.Build.Model)}, Version Name: {(global::Android.OS.Build.VERSION.SdkInt)}, Version Number: {(global::Android.OS.Build.VERSION.Release)}." +
                                          $" X,Y DPI: {_device.Display.Xdpi},{_device.Display.Ydpi}. Scale: {_device.Display.Scale}." +
                                          $" Width,Height: {_device.Display.Width},{_device.Display.Height}.");
                return _device;
            }
        }

        public bool IsIPhoneX => false;

        /// <summary>
        /// Returns a new default-valued inset on each read.
        /// </summary>
        public SafeAreaInset SafeAreaInsets => new SafeAreaInset();
    }
}
