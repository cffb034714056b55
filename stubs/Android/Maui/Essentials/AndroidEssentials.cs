// Stand-in for what MAUI's Android build fills in on a phone: the Essentials services (preferences, device, display,
// file system, connectivity, app info, secure storage, launcher, browser, share, e-mail, web sign-in, screen reader,
// vibration, file and photo pickers, named font sizes) and the dispatcher over the main looper. net10.0 MAUI leaves them unset and their setters are internal, so they are set
// here by reflection, once, when the MauiApplication is created.
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidEssentials
    {
        static bool s_installed;

        /// <summary>Sets MAUI's platform services and dispatcher to the Android stand-in's, once.</summary>
        public static void Install()
        {
            if (s_installed)
                return;
            s_installed = true;
            if (DispatcherProvider.Current is DispatcherProvider)
                DispatcherProvider.SetCurrent(new LooperDispatcherProvider());
            Set(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", new SharedPreferencesStore());
            Set(typeof(Microsoft.Maui.Storage.SecureStorage), "SetDefault", new SharedPreferencesStore("secure_storage"));
            Set(typeof(Microsoft.Maui.Storage.FileSystem), "SetCurrent", new AndroidFileSystem());
            Set(typeof(Microsoft.Maui.Devices.DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
            Set(typeof(Microsoft.Maui.Devices.DeviceDisplay), "SetCurrent", new AndroidDeviceDisplay());
            Set(typeof(Microsoft.Maui.Devices.Vibration), "SetDefault", new AndroidDeviceInfo());
            Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", new AndroidConnectivity());
            Set(typeof(AppInfo), "SetCurrent", new AndroidAppInfo());
            Set(typeof(Launcher), "SetDefault", new AndroidLauncher());
            Set(typeof(Browser), "SetDefault", new AndroidLauncher());
            Set(typeof(Microsoft.Maui.ApplicationModel.DataTransfer.Share), "SetDefault", new AndroidLauncher());
            Set(typeof(Microsoft.Maui.ApplicationModel.Communication.Email), "SetDefault", new AndroidEmail());
            Set(typeof(Microsoft.Maui.Authentication.WebAuthenticator), "SetDefault", new AndroidWebAuthenticator());
            Set(typeof(Microsoft.Maui.Accessibility.SemanticScreenReader), "SetDefault", new AndroidLauncher());
            Set(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", new AndroidPickers());
            Set(typeof(Microsoft.Maui.Media.MediaPicker), "SetDefault", new AndroidPickers());
            Microsoft.Maui.Controls.DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new AndroidFontNamedSizeService());
        }

        static void Set(Type type, string method, object implementation)
            => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
    }
}
