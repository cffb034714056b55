/*
 * Wraps each Android Bluetooth LE call this library uses in a static method that takes one shared
 * lock, so no two of these calls run at the same time on different threads. The methods cover the
 * whole connection life: looking up a device, connecting GATT, discovering services, resolving a
 * service, characteristic and descriptor by UUID string, requesting an MTU, writing, disconnecting
 * and closing, plus starting and stopping a scan. Each method returns whatever the platform call
 * returns, and only StopScan catches exceptions.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;

namespace PE.Ble.Droid
{
    public static class AndroidBleApi
    {
        /// <summary>
        /// One lock object serves every wrapper below, and it is held only for the single platform
        /// call, not across the asynchronous GATT callbacks that follow.
        /// </summary>
        static readonly object _androidBleApiLock = new object();
        // protects all android BLE API calls.
        // android docs call this an implementation detail.
        // the Object Browser Sample (part of Android RuntimeSDK)
        // protects most/all calls with a lock similarly.

        public static BluetoothDevice GetRemoteDevice(this BluetoothAdapter bluetoothAdapter, string address)
        {
            // This is the only extension method here; the inner call binds to the adapter's own
            // instance method, because C# prefers instance methods over extensions, so it does not
            // recurse.
            lock (_androidBleApiLock)
            {
                return bluetoothAdapter.GetRemoteDevice(address); // returns null if address invalid.
            }
        }

        public static ProfileState GetConnectionState(BluetoothManager bluetoothManager, BluetoothDevice bluetoothDevice, ProfileType profileType)
        {
            lock (_androidBleApiLock)
            {
                return bluetoothManager.GetConnectionState(bluetoothDevice, profileType);
            }
        }

        public static BluetoothGatt ConnectGatt(Context context, BluetoothDevice bluetoothDevice, BluetoothGattCallback callback)
        {
            lock (_androidBleApiLock)
            {
                // autoConnect is false, so Android makes one direct connection attempt instead of
                // waiting in the background, and the LE transport is forced so dual-mode devices
                // are not reached over classic Bluetooth.
                return bluetoothDevice.ConnectGatt(context, false, callback, BluetoothTransports.Le);
            }
        }

        public static bool DiscoverServices(BluetoothGatt bluetoothGatt)
        {
            lock (_androidBleApiLock)
            {
                return bluetoothGatt.DiscoverServices();
            }
        }

        public static BluetoothGattService GetService(BluetoothGatt bluetoothGatt, string uuidForService)
        {
            lock (_androidBleApiLock)
            {
                // Java UUID.FromString throws on a malformed string, and the same holds for the
                // characteristic and descriptor lookups below; a service the device lacks comes
                // back as null.
                return bluetoothGatt.GetService(Java.Util.UUID.FromString(uuidForService));
            }
        }

        public static BluetoothGattCharacteristic GetCharacteristic(BluetoothGattService bluetoothGattService, string uuidForCharacteristic)
        {
            lock (_androidBleApiLock)
            {
                // The null-conditional lets a missing service from GetService flow through as a
                // null characteristic instead of throwing, so the two lookups can be chained;
                // GetDescriptor has no such guard.
                return bluetoothGattService?.GetCharacteristic(Java.Util.UUID.FromString(uuidForCharacteristic));
            }
        }

        public static BluetoothGattDescriptor GetDescriptor(BluetoothGattCharacteristic bluetoothCharacteristic, string uuidForDescriptor)
        {
            lock (_androidBleApiLock)
            {
                return bluetoothCharacteristic.GetDescriptor(Java.Util.UUID.FromString(uuidForDescriptor));
            }
        }

        public static bool RequestMtu(BluetoothGatt bluetoothGatt, int mtu)
        {
            lock (_androidBleApiLock)
            {
                return bluetoothGatt.RequestMtu(mtu);
            }
        }

        public static bool WriteCharacteristic(BluetoothGatt bluetoothGatt, BluetoothGattCharacteristic characteristic)
        {
            lock (_androidBleApiLock)
            {
                return bluetoothGatt.WriteCharacteristic(characteristic);
            }
        }

        public static bool WriteDescriptor(BluetoothGatt bluetoothGatt, BluetoothGattDescriptor descriptor)
        {
            lock (_androidBleApiLock)
            {
                return bluetoothGatt.WriteDescriptor(descriptor);
            }
        }

        public static void Disconnect(BluetoothGatt bluetoothGatt)
        {
            lock (_androidBleApiLock)
            {
                bluetoothGatt.Disconnect();
            }
        }

        public static void Close(BluetoothGatt bluetoothGatt)
        {
            lock (_androidBleApiLock)
            {
                bluetoothGatt.Close();
            }
        }

        public static void StartScan(BluetoothLeScanner scanner, List<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            lock (_androidBleApiLock)
            {
                scanner.StartScan(filters, settings, callback);
            }
        }

        public static void StopScan(BluetoothLeScanner scanner, ScanCallback callback)
        {
            // The try sits outside the lock, so the lock is already released when an exception
            // reaches the empty catch, and the caller never sees a stop failure.
            try
            {
                lock (_androidBleApiLock)
                {
                    scanner.StopScan(callback);
                }
            }
            catch { }  //StopScan may create android.os.DeadObjectException in rare circumstances.
                       //the object being healthy is a prerequisite for calling StopScan,
                       //but that's a circular reference.  (Check for health in StopScan? We don't know the circularity exists
                       //unless we Stop.)
        }
    }
}
