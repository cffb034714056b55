// Stand-in only (no Android type): the settings of the stand-in phone and the process state its services share.
// Each setting reads an environment variable once; tests and the launcher may also set it in code.
namespace Android.StandIn
{
    public static class AndroidHost
    {
        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

        /// <summary>BELNENOR_ANDROID_MANUFACTURER: Build.Manufacturer.</summary>
        public static string Manufacturer { get; set; } = Env("BELNENOR_ANDROID_MANUFACTURER", "Google");

        /// <summary>BELNENOR_ANDROID_MODEL: Build.Model.</summary>
        public static string Model { get; set; } = Env("BELNENOR_ANDROID_MODEL", "Pixel 8");

        /// <summary>BELNENOR_ANDROID_SDK: Build.VERSION.SdkInt (34 is Android 14).</summary>
        public static int SdkInt { get; set; } = int.Parse(Env("BELNENOR_ANDROID_SDK", "34"));

        public static string Release { get; set; } = "14";

        /// <summary>BELNENOR_ANDROID_LOCALE: the phone's language and region (Locale.Default), "en-US" unless set.</summary>
        public static string Locale { get; set; } = Env("BELNENOR_ANDROID_LOCALE", "en-US");

        public static string PackageName { get; set; } = Env("BELNENOR_ANDROID_PACKAGE", "com.belnenor.app");

        public static string VersionName { get; set; } = "1.0";

        public static long VersionCode { get; set; } = 1;

        /// <summary>BELNENOR_ANDROID_DATA: the app's internal storage (FilesDir, CacheDir, shared preferences).</summary>
        public static string DataDirectory { get; set; } = Env("BELNENOR_ANDROID_DATA",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BelneNor", "android"));

        /// <summary>BELNENOR_ANDROID_EXTERNAL: app-specific external storage (GetExternalFilesDir).</summary>
        public static string ExternalDirectory { get; set; } = Env("BELNENOR_ANDROID_EXTERNAL", null);

        /// <summary>BELNENOR_ANDROID_LOCATION: whether location services are on ("false" turns them off).</summary>
        public static bool LocationEnabled { get; set; } = Env("BELNENOR_ANDROID_LOCATION", "true") != "false";

        /// <summary>Permissions the user has granted ("all" in BELNENOR_ANDROID_PERMISSIONS, the default, grants every one).</summary>
        public static bool GrantAllPermissions { get; set; } = Env("BELNENOR_ANDROID_PERMISSIONS", "all") == "all";

        static readonly HashSet<string> s_granted = new HashSet<string>();

        /// <summary>Whether the app holds the permission: all are held by default, else those the user allowed when asked.</summary>
        public static bool IsPermissionGranted(string permission)
        {
            lock (s_granted)
                return GrantAllPermissions || s_granted.Contains(permission);
        }

        /// <summary>Android's permission dialog: a user who agrees (BELNENOR_ANDROID_USER) allows the permissions asked for.</summary>
        public static void RequestPermissions(IEnumerable<string> permissions)
        {
            Console.WriteLine($"I/PermissionController: request {string.Join(", ", permissions)}: {(UserAgrees ? "allowed" : "denied")}");
            if (UserAgrees)
                lock (s_granted)
                    s_granted.UnionWith(permissions);
        }

        static readonly List<Android.Content.Intent> s_started = new List<Android.Content.Intent>();

        /// <summary>The intents of the activities the app started (settings panels, share sheets), newest last.</summary>
        public static IReadOnlyList<Android.Content.Intent> StartedActivities
        {
            get
            {
                lock (s_started)
                    return s_started.ToList();
            }
        }

        /// <summary>
        /// How the stand-in user answers an activity started for a result (turn Bluetooth on, a location settings
        /// dialog; a picker: Pick): BELNENOR_ANDROID_USER=decline makes the user decline; by default the user agrees, and what was asked
        /// for is then done (Bluetooth turns on).
        /// </summary>
        public static bool UserAgrees { get; set; } = Env("BELNENOR_ANDROID_USER", "agree") != "decline";

        /// <summary>BELNENOR_ANDROID_PICK: the file (its full path) the user picks in the system's document or photo picker;
        /// unset, the user backs out of the picker.</summary>
        public static string Pick { get; set; } = Env("BELNENOR_ANDROID_PICK", null);

        internal static bool AnswerActivityRequest(Android.Content.Intent intent, out Android.Content.Intent data)
        {
            data = null;
            if (intent.Action is Android.Content.Intent.ActionOpenDocument or Android.Content.Intent.ActionGetContent or "android.provider.action.PICK_IMAGES")
            {
                Console.WriteLine($"I/Picker: {(Pick != null ? "picked " + Pick : "backed out")}");
                if (Pick != null)
                    data = new Android.Content.Intent().SetData(Android.Net.Uri.Parse("content://com.android.externalstorage.documents" + new Uri(Pick).AbsolutePath));
                return Pick != null;
            }
            if (!UserAgrees)
                return false;
            if (intent.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable)
                BluetoothHost.Enabled = true;
            return true;
        }

        internal static void RecordStartedActivity(Android.Content.Intent intent)
        {
            lock (s_started)
                s_started.Add(intent);
            Console.WriteLine($"I/ActivityManager: START {intent.Action ?? intent.Component}" + (intent.Data != null ? $" {intent.Data}" : ""));
        }

        /// <summary>The screen: width and height in pixels and density (1 = 160 dpi).</summary>
        public static int ScreenWidthPixels { get; set; } = 1080;
        public static int ScreenHeightPixels { get; set; } = 2400;
        public static float ScreenDensity { get; set; } = 2.625f;
    }
}
