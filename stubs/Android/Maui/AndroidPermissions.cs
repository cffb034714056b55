// Stand-in for the permissions of MAUI's Android build that the app checks (Permissions.Microphone, Permissions.Camera):
// on Android they are BasePlatformPermissions with their Android permissions; net10.0 MAUI's throw from every check.
// These answer from the app context's granted permissions, as BasePlatformPermission does.
namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidPermissions
    {
        public class Microphone : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { (Android.Manifest.Permission.RecordAudio, true) };
        }

        public class Camera : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { (Android.Manifest.Permission.Camera, true) };
        }
    }
}
