// Stand-in for Mono.Android's Android.Provider.Settings (the settings screens an app can open).
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Panel
        {
            public const string ActionInternetConnectivity = "android.settings.panel.action.INTERNET_CONNECTIVITY";
            public const string ActionWifi = "android.settings.panel.action.WIFI";
        }
    }
}
