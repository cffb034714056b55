// Stand-in for Google Play services' Android.Gms.Location.LocationSettingsRequest.
namespace Android.Gms.Location
{
    public class LocationSettingsRequest : Java.Lang.Object
    {
        internal List<LocationRequest> Requests { get; } = new List<LocationRequest>();

        public class Builder : Java.Lang.Object
        {
            readonly LocationSettingsRequest _request = new LocationSettingsRequest();

            public Builder AddLocationRequest(LocationRequest request) { _request.Requests.Add(request); return this; }
            public LocationSettingsRequest Build() => _request;
        }
    }
}
