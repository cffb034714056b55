// Stand-in for MAUI's Android Permissions.LocationWhenInUse (net10.0 MAUI's throws from every check): the coarse and fine
// location permissions, checked and asked for through the stand-in's BasePlatformPermission.
namespace Microsoft.Maui.ApplicationModel
{
    public class LocationWhenInUse : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
        [
            (Android.Manifest.Permission.AccessCoarseLocation, true),
            (Android.Manifest.Permission.AccessFineLocation, true),
        ];
    }
}
