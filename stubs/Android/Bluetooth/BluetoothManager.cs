// Stand-in for Mono.Android's Android.Bluetooth.BluetoothManager.
namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        /// <summary>
        /// The profile is ignored here; Android accepts only GATT or GATT server.
        /// </summary>
        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile)
        {
            return device != null && device.HasConnectedGatt() ? ProfileState.Connected : ProfileState.Disconnected;
        }

        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
        {
            return Android.StandIn.BluetoothHost.Devices.Where(d => d.HasConnectedGatt()).ToList();
        }
    }
}
