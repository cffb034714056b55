// Stand-in for Mono.Android's Android.Locations.LocationManager: providers are on while the setting
// Android.StandIn.AndroidHost.LocationEnabled says location is on.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string NetworkProvider = "network";
        public const string GpsProvider = "gps";

        public bool IsProviderEnabled(string provider) => Android.StandIn.AndroidHost.LocationEnabled && (provider == NetworkProvider || provider == GpsProvider);

        public bool IsLocationEnabled => Android.StandIn.AndroidHost.LocationEnabled;
    }
}
