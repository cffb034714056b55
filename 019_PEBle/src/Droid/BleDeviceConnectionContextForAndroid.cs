/*
 * Holds the Android BLE objects for one device connection: the device is fixed at construction,
 * while the GATT handle, disconnect request, four characteristics and event handler stay null
 * until code in this assembly assigns them through the internal setters.
 */
using Android.Bluetooth;
using PE.Ble.Droid.BleRequests;

namespace PE.Ble.Droid
{
    class BleDeviceConnectionContextForAndroid
    {
        public BleDeviceConnectionContextForAndroid(BluetoothDevice bluetoothDevice)
        {
            BluetoothDevice = bluetoothDevice;
        }
        public BluetoothDevice BluetoothDevice { get; internal set; }
        public BluetoothGatt BluetoothGatt { get; internal set; }
        public BleDisconnectRequest BleDisconnectRequest { get; internal set; }
        public BluetoothGattCharacteristic SessionCharacteristic { get; internal set; }
        public BluetoothGattCharacteristic PrintJobCharacteristic { get; internal set; }
        public BluetoothGattCharacteristic PiclRequestCharacteristic { get; internal set; }
        public BluetoothGattCharacteristic PiclResponseCharacteristic { get; internal set; }

        public BleDeviceEventHandler BleDeviceEventHandler { get; internal set; }
    }
}
