// Stand-in only (no Android type): the Wi-Fi network of the stand-in phone.
//   BELNENOR_WIFI_ENABLED=false turns Wi-Fi off; BELNENOR_WIFI_SSID names the network joined (BSSID in BELNENOR_WIFI_BSSID).
//   BELNENOR_NSD_SERVICES lists the services it finds, separated by ';', each "name=host:port" (type _pdl-datastream._tcp.)
//   or "name=host:port=type".
namespace Android.StandIn
{
    public static class NetworkHost
    {
        static readonly List<NetworkService> s_services = new List<NetworkService>();
        static bool s_wifiEnabled = Environment.GetEnvironmentVariable("BELNENOR_WIFI_ENABLED") != "false";

        static NetworkHost()
        {
            var setting = Environment.GetEnvironmentVariable("BELNENOR_NSD_SERVICES");
            if (!string.IsNullOrWhiteSpace(setting))
            {
                foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = entry.Split('=');
                    var endpoint = parts[1].Split(':');
                    AddService(new NetworkService(parts[0], parts.Length > 2 ? parts[2] : "_pdl-datastream._tcp.", endpoint[0], int.Parse(endpoint[1])));
                }
            }
        }

        /// <summary>Turning Wi-Fi on or off sends the WIFI_STATE_CHANGED broadcast, as on a phone.</summary>
        public static bool WifiEnabled
        {
            get => s_wifiEnabled;
            set
            {
                if (s_wifiEnabled == value)
                    return;
                s_wifiEnabled = value;
                var intent = new Android.Content.Intent(Android.Net.Wifi.WifiManager.WifiStateChangedAction);
                intent.PutExtra(Android.Net.Wifi.WifiManager.ExtraWifiState, (int)(value ? Android.Net.Wifi.WifiState.Enabled : Android.Net.Wifi.WifiState.Disabled));
                Android.App.Application.Context.SendBroadcast(intent);
            }
        }

        public static string Ssid { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_WIFI_SSID") ?? "BelneNor-Lab";

        public static string Bssid { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_WIFI_BSSID") ?? "02:00:00:00:01:00";

        public static IReadOnlyList<NetworkService> Services
        {
            get
            {
                lock (s_services)
                    return s_services.ToList();
            }
        }

        public static void AddService(NetworkService service)
        {
            lock (s_services)
            {
                s_services.RemoveAll(s => s.Name == service.Name);
                s_services.Add(service);
            }
        }

        public static void Clear()
        {
            lock (s_services)
                s_services.Clear();
        }
    }
}
