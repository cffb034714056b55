// Stand-in for MAUI's Android-only Permissions.BasePlatformPermission (the one whose RequiredPermissions a permission
// overrides with its Android permissions): net10.0 MAUI's BasePlatformPermission has no RequiredPermissions and throws
// from every check. This one stands in MAUI's namespace and answers from the app context's granted permissions.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.ApplicationModel
{
    public class BasePlatformPermission : Permissions.BasePlatformPermission
    {
        /// <summary>
        /// The Android permissions the permission needs, and whether each is granted at run time.
        /// </summary>
        public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

        /// <summary>
        /// Granted when the app context holds every run-time permission of RequiredPermissions.
        /// </summary>
        public override Task<PermissionStatus> CheckStatusAsync()
        {
            var context = Android.App.Application.Context;
            bool granted = RequiredPermissions.Where(p => p.isRuntime)
                .All(p => context.CheckSelfPermission(p.androidPermission) == Android.Content.PM.Permission.Granted);
            return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>
        /// Asks the stand-in user for the run-time permissions not yet granted (Android's permission dialog), then reports
        /// the status.
        /// </summary>
        public override async Task<PermissionStatus> RequestAsync()
        {
            if (await CheckStatusAsync() != PermissionStatus.Granted)
                Android.StandIn.AndroidHost.RequestPermissions(RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission));
            return await CheckStatusAsync();
        }

        public override void EnsureDeclared()
        {
        }

        public override bool ShouldShowRationale() => false;
    }
}
