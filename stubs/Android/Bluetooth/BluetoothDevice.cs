// Stand-in for Mono.Android's Android.Bluetooth.BluetoothDevice: a remote device. What it is and does (its
// advertisement, its GATT server, the TCP endpoint behind its RFCOMM socket) comes from Android.StandIn.BluetoothHost.
namespace Android.Bluetooth
{
    public sealed class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraRssi = "android.bluetooth.device.extra.RSSI";

        readonly List<BluetoothGatt> _gatts = new List<BluetoothGatt>();

        internal BluetoothDevice(string address)
        {
            Address = address;
            Type = BluetoothDeviceType.Unknown;
            BondState = Bond.None;
            BluetoothClass = new BluetoothClass(0x1F00);
        }

        public string Address { get; }
        public string Name { get; internal set; }
        public BluetoothDeviceType Type { get; internal set; }
        public Bond BondState { get; internal set; }
        public BluetoothClass BluetoothClass { get; internal set; }

        internal bool InRange { get; set; }
        internal int Rssi { get; set; } = -60;
        internal string RfcommEndpoint { get; set; }
        internal Android.StandIn.GattPeripheral Peripheral { get; set; }
        internal Android.Bluetooth.LE.ScanRecord Advertisement { get; set; }

        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
            => ConnectGatt(context, autoConnect, callback, BluetoothTransports.Auto);

        /// <summary>Starts connecting; the callback hears the outcome on the Bluetooth thread.</summary>
        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
        {
            // autoConnect and the transport are ignored here, so an unreachable device fails after
            // the stub's fixed wait; on Android, autoConnect keeps waiting until the device
            // appears.
            var gatt = new BluetoothGatt(this, callback);
            lock (_gatts)
                _gatts.Add(gatt);
            gatt.StartConnect();
            return gatt;
        }

        internal void Forget(BluetoothGatt gatt)
        {
            lock (_gatts)
                _gatts.Remove(gatt);
        }

        internal bool HasConnectedGatt()
        {
            lock (_gatts)
                return _gatts.Any(g => g.IsConnected);
        }

        internal List<BluetoothGatt> ConnectedGatts()
        {
            lock (_gatts)
                return _gatts.Where(g => g.IsConnected).ToList();
        }

        /// <summary>
        /// The UUID is ignored here; Android looks up the RFCOMM channel for it through SDP when
        /// the socket connects.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

        /// <summary>The hidden createRfcommSocket(int) that callers reach through JNI.</summary>
        internal BluetoothSocket CreateRfcommSocket(int channel) => new BluetoothSocket(this);

        /// <summary>The hidden removeBond() that callers reach through reflection.</summary>
        internal bool RemoveBond()
        {
            if (BondState == Bond.None)
                return false;
            BondState = Bond.None;
            var intent = new Android.Content.Intent(ActionBondStateChanged);
            intent.PutExtra(ExtraDevice, this);
            Android.App.Application.Context.SendBroadcast(intent);
            return true;
        }

        public bool CreateBond()
        {
            // Jumps straight to Bonded here, with no Bonding step, and the broadcast lacks the
            // bond state extras that Android always includes.
            BondState = Bond.Bonded;
            var intent = new Android.Content.Intent(ActionBondStateChanged);
            intent.PutExtra(ExtraDevice, this);
            Android.App.Application.Context.SendBroadcast(intent);
            return true;
        }

        public override string ToString() => Address;
    }
}
