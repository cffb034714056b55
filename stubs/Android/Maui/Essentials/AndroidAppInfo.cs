// Stand-in for MAUI's Android AppInfo: the package of Android.StandIn.AndroidHost.
namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidAppInfo : IAppInfo
    {
        public string PackageName => Android.StandIn.AndroidHost.PackageName;
        /// <summary>
        /// This gives the package name, where MAUI's Android AppInfo gives the app's label.
        /// </summary>
        public string Name => Android.StandIn.AndroidHost.PackageName;
        public string VersionString => Android.StandIn.AndroidHost.VersionName;
        public Version Version => Version.Parse(Android.StandIn.AndroidHost.VersionName);
        public string BuildString => Android.StandIn.AndroidHost.VersionCode.ToString();
        public void ShowSettingsUI() => Android.App.Application.Context.StartActivity(new Android.Content.Intent("android.settings.APPLICATION_DETAILS_SETTINGS"));
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }
}
