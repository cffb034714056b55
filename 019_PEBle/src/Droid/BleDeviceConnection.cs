/*
 * Android side of a connection to one BLE printer. MainConnectionTaskForPlatform resolves the
 * remote device from the connection token and listens for ACL disconnect broadcasts while the base
 * class's MainConnectionTask runs. The overrides share _connectionContext, which MakeBleConnection
 * fills with the GATT handle, characteristics and event handler; the disconnect, ownership, close
 * and write members read what it stored. Every GATT step follows one pattern: install a request
 * object on the event handler, start the Android call, then wait for the matching callback to
 * complete that request. Connect, disconnect, ownership checks and close serialize on _apiLock,
 * while writes serialize on _apiWriteLock.
 */
using Android.Bluetooth;
using Android.Content;
using PE.Ble.Droid.BleRequests;
using PE.MonitoringEngine;
using PE.PrinterServices;
using CymeNia.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PE.Ble.Droid
{
    /// <summary>
    /// Encapsulates the underlying BLE API to communicate with a specific BLE device.
    /// </summary>
    internal class BleDeviceConnection : PE.Ble.BleDeviceConnection
    {
        /// <summary>
        /// Source of the Bluetooth system service and the place the disconnect broadcast receiver
        /// is registered.
        /// </summary>
        private Context _context;
        /// <summary>
        /// Holds the device, GATT handle and characteristics. It is null until
        /// MainConnectionTaskForPlatform resolves a remote device, and is replaced on each run.
        /// </summary>
        private BleDeviceConnectionContextForAndroid _connectionContext;
        /// <summary>
        /// Serializes connect, disconnect, ownership check and close against each other.
        /// </summary>
        private object _apiLock = new object();
        /// <summary>
        /// Guards writes only against other writes, so a write does not wait for a connect or
        /// disconnect holding _apiLock.
        /// </summary>
        private object _apiWriteLock = new object();

        public BleDeviceConnection(Context context, PrinterInformation printerInformation, PiclBmpService piclBmpService) : base(printerInformation, piclBmpService)
        {
            _context = context;
        }
               
        /// <summary>
        /// Native implementation of the task that connects the device.
        /// </summary>
        protected override void MainConnectionTaskForPlatform()
        {
            // Without a Bluetooth manager or adapter the method returns without setting any
            // connect or disconnect result.
            var debugName = this.PrinterInformation.DebugName;
            var bluetoothManager = (BluetoothManager)_context.GetSystemService(Context.BluetoothService);
            var bluetoothAdapter = bluetoothManager?.Adapter;
            if (bluetoothAdapter == null) return;
               
            // The printer's ConnectionToken is used as the address for looking up the remote
            // device.
            var remoteDevice = AndroidBleApi.GetRemoteDevice(bluetoothAdapter, PrinterInformation.ConnectionToken);
            if (remoteDevice == null)
            {
                // The connect attempt is reported as NullBluetoothDevice and the disconnect as
                // InvalidBleDevice before returning, so no connection is tried.
                TrySetConnectResult(new BleConnectResult(false, BleConnectError.NullBluetoothDevice, null));
                TrySetDisconnectResult(new BleDisconnectResult(false, DisconnectReason.InvalidBleDevice));
                return;
            }

            _connectionContext = new BleDeviceConnectionContextForAndroid(remoteDevice);
            // ACL_DISCONNECTED broadcasts are not filtered by device. The callback therefore
            // checks this device's GATT state and reports a system disconnect only when that state
            // is Disconnected.
            var receiver = new BluetoothBroadcastReceiver(() =>
            {
                // when we receive a disconnect (ACTION_ACL_DISCONNECTED) indicate that it came from the peripheral and let the monitor know.
                ProfileState connectionState = AndroidBleApi.GetConnectionState(bluetoothManager, remoteDevice, ProfileType.Gatt);
                if (connectionState == ProfileState.Disconnected)
                {
                    // let the task know the signal has been lost.
                    TrySetSystemDisconnectResult(new BleDisconnectResult(true, DisconnectReason.SystemDisconnect));
                }
            });

            try
            {
                // The receiver is registered before the main task starts, so a link loss during
                // the connect sequence is also seen.
                var intentFilter = new IntentFilter();
                intentFilter.AddAction("android.bluetooth.device.action.ACL_DISCONNECTED");
                _context.RegisterReceiver(receiver, intentFilter);
                MainConnectionTask(debugName);
            }
            finally
            {
                // Unregistering in finally removes the receiver even when MainConnectionTask
                // throws.
                _context.UnregisterReceiver(receiver);
            }
        }
        
        /// <summary>
        /// Runs the whole connect sequence under _apiLock, so it cannot overlap a disconnect, close
        /// or ownership check.
        /// </summary>
        protected override BleConnectError? MakeBleConnection()
        {
            lock (_apiLock)
            {
                try
                {
                    return MakeBleConnectionImplementation();
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Runs the steps in a fixed order, and each step runs only while significantError is still
        /// true. A step that fails sets that flag false and stores its error in result, so later
        /// steps are skipped and the first error is returned. The one exception is the final MTU
        /// check, which can set MTUIsTooSmall without clearing the flag. The method returns null
        /// when all steps pass.
        /// </summary>
        private BleConnectError? MakeBleConnectionImplementation()
        {
            BleConnectError? result = null;
            try
            {
                // The disconnect request wraps the base's SystemDisconnectTaskCompletionSource, so
                // a GATT Disconnected callback completes the system-disconnect result.
                var bleDisconnectRequest = new BleDisconnectRequest(this.SystemDisconnectTaskCompletionSource);
                // Every characteristic change the handler receives is passed to
                // HandleIncomingPiclPacketData.
                var bleDeviceEventHandler = new BleDeviceEventHandler(bleDisconnectRequest, HandleIncomingPiclPacketData);
                var bleConnectRequest = new BleConnectRequest();
                // The connect request is installed before ConnectGatt so the first
                // connection-state callback finds it.
                bleDeviceEventHandler.BleRequest = bleConnectRequest;

                // start API connection sequence
                var bluetoothDevice = _connectionContext.BluetoothDevice;
                var bluetoothGatt = AndroidBleApi.ConnectGatt(_context, bluetoothDevice, bleDeviceEventHandler);
                // The context is assigned right after ConnectGatt, so OnDisconnect and OnClose can
                // reach this GATT even if a later step fails.
                _connectionContext.BleDisconnectRequest = bleDisconnectRequest;
                _connectionContext.BluetoothGatt = bluetoothGatt;
                var significantError = bluetoothGatt != null;
                if (significantError)
                {
                    // A false return from the wait is reported as ConnectionTimeout.
                    significantError = WaitForConnectRequestToComplete(bleConnectRequest);
                    if (!significantError) result = BleConnectError.ConnectionTimeout;
                }
                else
                {
                    result = BleConnectError.BluetoothGattNull;
                }

                if (significantError)
                {
                    // discover services
                    var discoverServicesRequest = new DiscoverBleServicesRequest();
                    bleDeviceEventHandler.BleRequest = discoverServicesRequest;
                    significantError = AndroidBleApi.DiscoverServices(bluetoothGatt);
                    if (significantError)
                    {
                        // Waits up to 3000 ms for OnServicesDiscovered to complete the request.
                        significantError = WaitForRequestToComplete(discoverServicesRequest, 3000);
                        if (!significantError) result = BleConnectError.CouldNotDiscoverServices;
                    }
                    else
                    {
                        result = BleConnectError.CouldNotStartDiscoveringServices;
                    }
                }

                // get Gatt service
                BluetoothGattService bluetoothGattService;
                BluetoothGattCharacteristic printJobCharacteristic = null;
                BluetoothGattCharacteristic sessionCharacteristic = null;
                BluetoothGattCharacteristic piclRequestCharacteristic = null;
                BluetoothGattCharacteristic piclResponseCharacteristic = null;
                BluetoothGattDescriptor piclResponseConfigDescriptor = null;
                if (significantError)
                {
                    // Only the PICL response characteristic is required here. A missing session,
                    // print-job or PICL request characteristic is stored as null, and
                    // WriteCharacteristicValue then answers (false, -1, false) for that UUID.
                    bluetoothGattService = AndroidBleApi.GetService(bluetoothGatt, APOLLO_SERVICE_UUID);
                    sessionCharacteristic = AndroidBleApi.GetCharacteristic(bluetoothGattService, APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID);
                    printJobCharacteristic = AndroidBleApi.GetCharacteristic(bluetoothGattService, APOLLO_SERVICE_PRINT_JOB_CHARACTERISTIC_UUID);
                    piclRequestCharacteristic = AndroidBleApi.GetCharacteristic(bluetoothGattService, APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID);
                    piclResponseCharacteristic = AndroidBleApi.GetCharacteristic(bluetoothGattService, APOLLO_SERVICE_PICL_RESPONSE_CHARACTERISTIC_UUID);
                    if (piclResponseCharacteristic == null)
                    {
                        significantError = false;
                        result = BleConnectError.CouldNotEnableNotification;
                    }
                }

                if (significantError)
                {
                    // enable notifications
                    significantError = bluetoothGatt.SetCharacteristicNotification(piclResponseCharacteristic, true);
                    if (!significantError) result = BleConnectError.CouldNotEnableNotification;
                }

                // enable indications
                if (significantError)
                {
                    // Writes the enable-indication value to the response characteristic's config
                    // descriptor. OnDescriptorWrite must complete the write within 3000 ms.
                    piclResponseConfigDescriptor = AndroidBleApi.GetDescriptor(piclResponseCharacteristic, APOLLO_SERVICE_PICL_RESPONSE_CONFIG_DESCRIPTOR_UUID);
                    piclResponseConfigDescriptor.SetValue(BluetoothGattDescriptor.EnableIndicationValue.ToArray());
                    var bleDescriptorWriteRequest = new BleDescriptorWriteRequest();
                    bleDeviceEventHandler.BleRequest = bleDescriptorWriteRequest;
                    significantError = AndroidBleApi.WriteDescriptor(bluetoothGatt, piclResponseConfigDescriptor);
                    if (significantError)
                    {
                        significantError = WaitForRequestToComplete(bleDescriptorWriteRequest, 3000);
                        if (!significantError) result = BleConnectError.WriteDescriptorTimeout;
                    }
                    else
                    {
                        result = BleConnectError.CouldNotWriteDescriptor;
                    }
                }

                // request mtu
                if (significantError)
                {
                    // Note that ATT is in charge of MTU size for a connection, so it's likely that for any new connection we must re-negotiate.
                    var bleMtuRequest = new BleMtuRequest();
                    bleDeviceEventHandler.BleRequest = bleMtuRequest;
                    // Asks for an MTU of 255. OnMtuChanged reports the value actually granted. For
                    // example, a grant of 185 is stored in MTU, while a grant of 23 is below 50,
                    // so the result is MTUIsTooSmall and MTU keeps its previous value.
                    significantError = AndroidBleApi.RequestMtu(bluetoothGatt, 255);
                    if (significantError)
                    {
                        significantError = WaitForRequestToComplete(bleMtuRequest, 3000);
                        if (!significantError) result = BleConnectError.CouldNotSetMTU;
                        else
                        {
                            if (bleMtuRequest.MTU < 50)
                            {
                                result = BleConnectError.MTUIsTooSmall;
                            }
                            else
                            {
                                MTU = bleMtuRequest.MTU;
                            }
                        }

                    }
                    else
                    {
                        result = BleConnectError.CouldNotRequestMTU;
                    }
                }



                // The handles are stored even after a failed step, with null for any
                // characteristic that was not looked up.
                _connectionContext.BleDisconnectRequest = bleDisconnectRequest;
                _connectionContext.BluetoothGatt = bluetoothGatt;
                _connectionContext.PrintJobCharacteristic = printJobCharacteristic;
                _connectionContext.SessionCharacteristic = sessionCharacteristic;
                _connectionContext.PiclRequestCharacteristic = piclRequestCharacteristic;
                _connectionContext.PiclResponseCharacteristic = piclResponseCharacteristic;
                _connectionContext.BleDeviceEventHandler = bleDeviceEventHandler;
            }
            catch (Exception ex)
            {
                // Any exception turns into Unknown; only the GATT object and disconnect request
                // from this attempt are assigned to the context.
                ProxyLogger.Instance.Error(this.GetType(), ex, "Unknown error.");
                // Any exception ends the sequence with Unknown, regardless of which step was
                // running.
                result = BleConnectError.Unknown;
            }
            return result;
        }

        /// <summary>
        /// Runs under _apiLock so a disconnect cannot interleave with a connect sequence or close.
        /// </summary>
        protected override void OnDisconnect()
        {
            lock (_apiLock)
            {
                OnDisconnectImplemenation();
            }
        }

        /// <summary>
        /// Does nothing if no GATT was ever created. Otherwise it asks Android to disconnect and
        /// waits up to 1500 ms for the Disconnected callback. It returns after that timeout whether
        /// or not the callback arrived.
        /// </summary>
        private void OnDisconnectImplemenation()
        {
            if (_connectionContext == null) return;
            if (_connectionContext.BluetoothGatt == null) return;
            AndroidBleApi.Disconnect(_connectionContext.BluetoothGatt);
            _connectionContext.BleDisconnectRequest.Completed.Wait(1500);
        }

        /// <summary>
        /// Under _apiLock, reports whether the last disconnect carried the status that
        /// BleDisconnectRequest treats as an ownership disconnect.
        /// </summary>
        protected override bool WasOwnershipTakenAway()
        {
            lock (_apiLock)
            {
                return WasOwnershipTakenAwayImplemenation();
            }
        }

        private bool WasOwnershipTakenAwayImplemenation()
        {
            if (_connectionContext.BleDisconnectRequest == null) return false;
            // True only when the disconnect request has completed and its recorded GATT status
            // matches the ownership-disconnect status. A disconnect that is still pending counts
            // as false.
            if (_connectionContext.BleDisconnectRequest.IsCompleted)
            {
                if (_connectionContext.BleDisconnectRequest.WasOwnershipDisconnect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Closes the GATT client under _apiLock; nothing happens if no GATT exists.
        /// </summary>
        protected override void OnClose()
        {
            lock (_apiLock)
            {
                OnCloseImplementation();
            }
        }

        private void OnCloseImplementation()
        {
            if (_connectionContext == null) return;
            if (_connectionContext.BluetoothGatt == null) return;
            AndroidBleApi.Close(_connectionContext.BluetoothGatt);
        }

        /// <summary>
        /// Returns (ok, GATT status as int, completed). Writes are serialized on _apiWriteLock so
        /// only one BleWriteRequest is current on the event handler at a time.
        /// </summary>
        protected override Tuple<bool, int, bool> WriteCharacteristicValue(string attributeUUID, Byte[] data, bool writeWithResponse, Func<Task, bool> wait)
        {
            lock (_apiWriteLock)
            {
                return WriteCharacteristicValueImplementation(attributeUUID, data, writeWithResponse, wait);
            }
        }

        /// <summary>
        /// Maps the three writable UUIDs to the stored characteristics. Any other UUID, or a
        /// characteristic stored as null, yields (false, -1, false) without writing.
        /// </summary>
        private Tuple<bool, int, bool> WriteCharacteristicValueImplementation(string attributeUUID, Byte[] data, bool writeWithResponse, Func<Task, bool> wait)
        {
            BluetoothGattCharacteristic characteristic = null;
            switch (attributeUUID)
            {
                case APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID:
                    characteristic = _connectionContext.SessionCharacteristic;
                    break;
                case APOLLO_SERVICE_PRINT_JOB_CHARACTERISTIC_UUID:
                    characteristic = _connectionContext.PrintJobCharacteristic;
                    break;
                case APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID:
                    characteristic = _connectionContext.PiclRequestCharacteristic;
                    break;
            }

            if (characteristic == null) return new Tuple<bool, int, bool>(false, -1, false);

            characteristic.SetValue(data);
            // Default write type waits for the printer's acknowledgement, while NoResponse does
            // not.
            characteristic.WriteType = writeWithResponse ? GattWriteType.Default : GattWriteType.NoResponse;
            var writeRequest = new BleWriteRequest();
            // The write request is installed before the write is issued so OnCharacteristicWrite
            // completes this request.
            _connectionContext.BleDeviceEventHandler.BleRequest = writeRequest;
            var success = AndroidBleApi.WriteCharacteristic(_connectionContext.BluetoothGatt, characteristic);
            if (success)
            {
                // The caller's wait delegate decides how long to wait and returns whether the
                // request completed in time.
                var completed = wait(writeRequest.Completed);
                var ok = writeRequest.Completed.Result;

                // After the write, the device's current GATT state is read again. If the device is
                // no longer Connected, completed is forced to false. For example, a write
                // acknowledged with Success on a link that then dropped returns (true, 0, false).
                var bluetoothManager = (BluetoothManager)_context.GetSystemService(Context.BluetoothService);
                var bluetoothAdapter = bluetoothManager?.Adapter;
                // Without an adapter the result is (false, -1, false), even though the write was
                // already issued.
                if (bluetoothAdapter == null) return new Tuple<bool, int, bool>(false, -1, false);
                var bluetoothDevice = AndroidBleApi.GetRemoteDevice(bluetoothAdapter, PrinterInformation.ConnectionToken);
                if (bluetoothDevice != null)
                {
                    var connectionState = AndroidBleApi.GetConnectionState(bluetoothManager, bluetoothDevice, ProfileType.Gatt);
                    if (connectionState != ProfileState.Connected)
                    {
                        completed = false; // treat as incomplete no matter what in this circumstance
                    }
                }

                return new Tuple<bool, int, bool>(ok, (int)writeRequest.Status, completed);
            }
            return new Tuple<bool, int, bool>(false, -1, false);
        }

        /// <summary>
        /// Forwards ACL_DISCONNECTED intents to the check action and ignores any other action.
        /// </summary>
        internal class BluetoothBroadcastReceiver : BroadcastReceiver
        {
            private Action _checkDisconnect;

            public BluetoothBroadcastReceiver(Action checkDisconnect)
            {
                _checkDisconnect = checkDisconnect;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == "android.bluetooth.device.action.ACL_DISCONNECTED")
                {
                    _checkDisconnect?.Invoke();
                }
            }
        }
    }
}
