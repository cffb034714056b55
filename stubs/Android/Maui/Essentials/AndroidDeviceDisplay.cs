// Stand-in for MAUI's Android DeviceDisplay: the stand-in phone's screen (Android.StandIn.AndroidHost).
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidDeviceDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        /// <summary>
        /// Orientation, rotation and the 60 Hz rate are fixed here, where Android reports the
        /// display's own.
        /// </summary>
        public DisplayInfo MainDisplayInfo => new DisplayInfo(Android.StandIn.AndroidHost.ScreenWidthPixels, Android.StandIn.AndroidHost.ScreenHeightPixels,
            Android.StandIn.AndroidHost.ScreenDensity, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }
}
