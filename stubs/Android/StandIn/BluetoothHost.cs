// Stand-in only (no Android type): the Bluetooth devices around the stand-in phone. There are none unless the
// setting BELNENOR_BT_DEVICES or a test adds some. The setting lists devices separated by ';', each as
// comma-separated key=value pairs:
//   name=M611-1234,address=00:11:22:33:44:55,type=classic|le|dual,bonded=true,class=0x680,
//   rfcomm=127.0.0.1:9100 (TCP endpoint behind its RFCOMM socket),
//   service=<uuid> (advertised service), mfr=<company id>:<hex data> (manufacturer data)
// BELNENOR_BT_ENABLED=false turns the radio off; BELNENOR_BT_PRESENT=false leaves the phone without one.
using Android.Bluetooth;
using Android.Bluetooth.LE;

namespace Android.StandIn
{
    public static class BluetoothHost
    {
        static readonly List<BluetoothDevice> s_devices = new List<BluetoothDevice>();
        static readonly Lazy<Android.OS.Looper> s_callbackLooper = new Lazy<Android.OS.Looper>(() => Android.OS.Looper.StartThread("Bluetooth"));
        static bool s_enabled = Environment.GetEnvironmentVariable("BELNENOR_BT_ENABLED") != "false";

        static BluetoothHost()
        {
            var setting = Environment.GetEnvironmentVariable("BELNENOR_BT_DEVICES");
            if (!string.IsNullOrWhiteSpace(setting))
                foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
                    AddFromSetting(entry);
        }

        public static bool Present { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_BT_PRESENT") != "false";

        /// <summary>Turning the radio on or off sends ActionStateChanged, as on a phone.</summary>
        public static bool Enabled
        {
            get => s_enabled;
            set
            {
                if (s_enabled == value)
                    return;
                s_enabled = value;
                var intent = new Android.Content.Intent(BluetoothAdapter.ActionStateChanged);
                intent.PutExtra(BluetoothAdapter.ExtraState, (int)(value ? State.On : State.Off));
                Android.App.Application.Context.SendBroadcast(intent);
            }
        }

        /// <summary>The thread on which GATT and scan callbacks arrive.</summary>
        internal static Android.OS.Looper CallbackLooper => s_callbackLooper.Value;

        public static IReadOnlyList<BluetoothDevice> Devices
        {
            get
            {
                lock (s_devices)
                    return s_devices.ToList();
            }
        }

        /// <summary>Adds a device in range of the phone and returns it.</summary>
        public static BluetoothDevice AddDevice(string name, string address, BluetoothDeviceType type, bool bonded = false,
            int deviceClass = 0x1F00, string rfcommEndpoint = null, GattPeripheral peripheral = null,
            IEnumerable<Java.Util.UUID> advertisedServices = null, IDictionary<int, byte[]> manufacturerData = null)
        {
            var device = new BluetoothDevice(address.ToUpperInvariant())
            {
                Name = name,
                Type = type,
                BondState = bonded ? Bond.Bonded : Bond.None,
                BluetoothClass = new BluetoothClass(deviceClass),
                RfcommEndpoint = rfcommEndpoint,
                Peripheral = peripheral,
                InRange = true,
            };
            device.Advertisement = new ScanRecord(name, advertisedServices?.ToList() ?? new List<Java.Util.UUID>(), manufacturerData ?? new Dictionary<int, byte[]>());
            lock (s_devices)
            {
                s_devices.RemoveAll(d => d.Address == device.Address);
                s_devices.Add(device);
            }
            return device;
        }

        public static void RemoveDevice(string address)
        {
            lock (s_devices)
                s_devices.RemoveAll(d => d.Address == address.ToUpperInvariant());
        }

        public static void Clear()
        {
            lock (s_devices)
                s_devices.Clear();
        }

        /// <summary>Takes a device out of range (false) or back (true); its open links drop.</summary>
        public static void SetInRange(BluetoothDevice device, bool inRange)
        {
            device.InRange = inRange;
            if (!inRange)
                foreach (var gatt in device.ConnectedGatts())
                    gatt.DropLink((GattStatus)8);
        }

        static void AddFromSetting(string entry)
        {
            var fields = entry.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(f => f.Split('=', 2))
                .ToDictionary(f => f[0].Trim().ToLowerInvariant(), f => f.Length > 1 ? f[1].Trim() : "");
            string Get(string key) => fields.TryGetValue(key, out var v) ? v : null;
            var type = (Get("type") ?? "classic").ToLowerInvariant() switch
            {
                "le" => BluetoothDeviceType.Le,
                "dual" => BluetoothDeviceType.Dual,
                _ => BluetoothDeviceType.Classic,
            };
            var services = Get("service") is string s ? new[] { Java.Util.UUID.FromString(s) } : null;
            Dictionary<int, byte[]> mfr = null;
            if (Get("mfr") is string m)
            {
                var parts = m.Split(':', 2);
                mfr = new Dictionary<int, byte[]> { [Convert.ToInt32(parts[0], 16)] = Convert.FromHexString(parts.Length > 1 ? parts[1] : "") };
            }
            AddDevice(Get("name"), Get("address"), type, Get("bonded") == "true",
                Get("class") is string c ? Convert.ToInt32(c, 16) : 0x1F00, Get("rfcomm"), null, services, mfr);
        }
    }
}
