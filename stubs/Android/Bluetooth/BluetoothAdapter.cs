// Stand-in for Mono.Android's Android.Bluetooth.BluetoothAdapter: the phone's radio. It sees the devices that
// Android.StandIn.BluetoothHost names (none unless a setting or a test adds one). Discovery sends ActionFound
// broadcasts for the classic devices in range.
namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        static readonly BluetoothAdapter s_default = new BluetoothAdapter();
        readonly Android.Bluetooth.LE.BluetoothLeScanner _scanner = new Android.Bluetooth.LE.BluetoothLeScanner();
        volatile bool _discovering;

        BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter => Android.StandIn.BluetoothHost.Present ? s_default : null;

        public bool IsEnabled => Android.StandIn.BluetoothHost.Enabled;

        /// <summary>
        /// Only On or Off here; Android also reports TurningOn and TurningOff while the radio
        /// changes state.
        /// </summary>
        public State State => IsEnabled ? State.On : State.Off;

        public bool IsDiscovering => _discovering;

        /// <summary>
        /// A fixed name here, where Android returns the name set for the phone's own adapter.
        /// </summary>
        public string Name => "Stand-in phone";

        /// <summary>Null while Bluetooth is off, as on a phone.</summary>
        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner => IsEnabled ? _scanner : null;

        public ICollection<BluetoothDevice> BondedDevices =>
            IsEnabled ? Android.StandIn.BluetoothHost.Devices.Where(d => d.BondState == Bond.Bonded).ToList() : new List<BluetoothDevice>();

        public static bool CheckBluetoothAddress(string address)
        {
            return address != null && System.Text.RegularExpressions.Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$");
        }

        /// <summary>A device object for any valid address (upper case, colon separated); it need not be in range.</summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (!CheckBluetoothAddress(address))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            return Android.StandIn.BluetoothHost.Devices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(address);
        }

        public bool StartDiscovery()
        {
            if (!IsEnabled)
                return false;
            _discovering = true;
            var context = Android.App.Application.Context;
            context.SendBroadcast(new Android.Content.Intent(ActionDiscoveryStarted));
            // SendBroadcast is called for each device before StartDiscovery returns, with only
            // ExtraDevice; Android sends these as the scan finds devices and always adds the
            // device class.
            foreach (var device in Android.StandIn.BluetoothHost.Devices.Where(d => d.InRange && d.Type != BluetoothDeviceType.Le))
            {
                var found = new Android.Content.Intent(BluetoothDevice.ActionFound);
                found.PutExtra(BluetoothDevice.ExtraDevice, device);
                context.SendBroadcast(found);
            }
            new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() => CancelDiscovery(), 12000);
            return true;
        }

        public bool CancelDiscovery()
        {
            if (!_discovering)
                return IsEnabled;
            _discovering = false;
            Android.App.Application.Context.SendBroadcast(new Android.Content.Intent(ActionDiscoveryFinished));
            return true;
        }
    }
}
