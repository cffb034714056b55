// Stand-in for Google Play services' Android.Gms.Location.LocationSettingsResponse.
namespace Android.Gms.Location
{
    public class LocationSettingsResponse : Java.Lang.Object
    {
        internal LocationSettingsResponse(LocationSettingsStates states) { LocationSettingsStates = states; }
        public LocationSettingsStates LocationSettingsStates { get; }
    }
}
