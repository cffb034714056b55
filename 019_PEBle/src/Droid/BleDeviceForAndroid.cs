/*
 * Wraps an Android BluetoothDevice as a BleDevice, passing the device's Name to the base and
 * keeping the native handle.
 */
using Android.Bluetooth;

namespace PE.Ble.Droid
{
    public class BleDeviceForAndroid : BleDevice
    {
        public BluetoothDevice BluetoothDevice { get; }

        public BleDeviceForAndroid(BluetoothDevice bluetoothDevice) : base(bluetoothDevice.Name)
        {
            BluetoothDevice = bluetoothDevice;
        }
    }
}
