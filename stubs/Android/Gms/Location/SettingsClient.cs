// Stand-in for Google Play services' Android.Gms.Location.SettingsClient: location settings are satisfied while
// location is on (Android.StandIn.AndroidHost.LocationEnabled); otherwise the check fails with a resolvable error.
namespace Android.Gms.Location
{
    public class SettingsClient : Java.Lang.Object
    {
        public Task<LocationSettingsResponse> CheckLocationSettingsAsync(LocationSettingsRequest request)
        {
            if (Android.StandIn.AndroidHost.LocationEnabled)
                return Task.FromResult(new LocationSettingsResponse(new LocationSettingsStates(true)));
            return Task.FromException<LocationSettingsResponse>(new Android.Gms.Common.Apis.ResolvableApiException("Location settings are not satisfied."));
        }
    }
}
