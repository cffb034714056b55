// Stand-in for Google Play services' Android.Gms.Location.LocationSettingsStates.
namespace Android.Gms.Location
{
    public class LocationSettingsStates : Java.Lang.Object
    {
        internal LocationSettingsStates(bool usable) { IsLocationUsable = usable; }
        public bool IsLocationUsable { get; }
        /// <summary>
        /// Always true here; Google's reports whether the device has location hardware.
        /// </summary>
        public bool IsLocationPresent => true;
    }
}
