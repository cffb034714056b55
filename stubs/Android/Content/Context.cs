// Stand-in for Mono.Android's Android.Content.Context. Every context of the process shares one state, as the
// contexts of one app do: the system services, the registered receivers and the app's storage.
using System.Collections.Concurrent;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string UsbService = "usb";
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NsdService = "servicediscovery";
        public const string InputMethodService = "input_method";
        public const string AccessibilityService = "accessibility";
        public const string WindowService = "window";
        public const string ClipboardService = "clipboard";

        static readonly ConcurrentDictionary<string, Java.Lang.Object> s_services = new ConcurrentDictionary<string, Java.Lang.Object>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> s_receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => Android.StandIn.AndroidHost.PackageName;

        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;

        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;

        /// <summary>Starts an activity: the stand-in host records the intent (Android.StandIn.AndroidHost.StartedActivities).</summary>
        public virtual void StartActivity(Intent intent) => Android.StandIn.AndroidHost.RecordStartedActivity(intent);

        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Android.StandIn.AndroidHost.IsPermissionGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        /// <summary>
        /// The mode is ignored here.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual Java.IO.File FilesDir => Dir(Path.Combine(Android.StandIn.AndroidHost.DataDirectory, "files"));

        public virtual Java.IO.File CacheDir => Dir(Path.Combine(Android.StandIn.AndroidHost.DataDirectory, "cache"));

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var root = Android.StandIn.AndroidHost.ExternalDirectory ?? Path.Combine(Android.StandIn.AndroidHost.DataDirectory, "external");
            return Dir(type == null ? Path.Combine(root, "files") : Path.Combine(root, "files", type));
        }

        static Java.IO.File Dir(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// The system services of the stand-in phone, one instance each for the process; null for a service the
        /// stand-in does not have, as for a service the phone lacks.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return s_services.GetOrAdd(name, CreateService);
        }

        static Java.Lang.Object CreateService(string name)
        {
            switch (name)
            {
                // The window, clipboard and accessibility names fall to the default and give null
                // here, though Android has these services.
                case BluetoothService: return new Android.Bluetooth.BluetoothManager();
                case UsbService: return new Android.Hardware.Usb.UsbManager();
                case WifiService: return new Android.Net.Wifi.WifiManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case NsdService: return new Android.Net.Nsd.NsdManager();
                case LocationService: return new Android.Locations.LocationManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receivers)
                s_receivers.Add((receiver, filter, this));
            // Always null here, where Android returns the last sticky broadcast that matches the
            // filter.
            return null;
        }

        /// <summary>
        /// The flags are ignored here.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ActivityFlags flags) => RegisterReceiver(receiver, filter);

        /// <summary>Throws for a receiver that is not registered, as Android does.</summary>
        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_receivers)
            {
                if (s_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Delivers the intent to every registered receiver whose filter matches, on the main looper.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> matches;
            // Only the action is compared here; Android also checks the intent's data, type and
            // categories, and its package or component when set.
            lock (s_receivers)
                matches = s_receivers.Where(r => r.Filter.MatchAction(intent.Action)).ToList();
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            foreach (var r in matches)
            {
                handler.Post(() =>
                {
                    bool stillRegistered;
                    lock (s_receivers)
                        stillRegistered = s_receivers.Any(x => x.Receiver == r.Receiver);
                    if (stillRegistered)
                        r.Receiver.OnReceive(r.Context, intent);
                });
            }
        }
    }
}
