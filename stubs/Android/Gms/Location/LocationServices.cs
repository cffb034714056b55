// Stand-in for Google Play services' Android.Gms.Location.LocationServices.
namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static SettingsClient GetSettingsClient(Android.App.Activity activity) => new SettingsClient();

        public static SettingsClient GetSettingsClient(Android.Content.Context context) => new SettingsClient();
    }
}
