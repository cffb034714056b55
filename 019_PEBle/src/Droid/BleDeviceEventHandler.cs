/*
 * Receives the Android GATT callbacks for one connection and completes whichever request object is
 * current. Only one request is held at a time; the connection code swaps in a new one through
 * BleRequest before each operation. Each callback acts only when the current request has its
 * matching type and otherwise ignores the event. Disconnects always complete the disconnect
 * request, and characteristic changes always go to the incoming-data delegate. The setter and all
 * callbacks share _callbackLock, so the request cannot change in the middle of a callback.
 */
using Android.Bluetooth;
using Android.Runtime;
using PE.Ble.Droid.BleRequests;
using System;

namespace PE.Ble.Droid
{
    /// <summary>
    /// Custom BluetoothGattCallback instances are provided and used to handle various API responses.
    /// </summary>
    public class BleDeviceEventHandler : BluetoothGattCallback
    {
        #region Default API Response Handlers

        /// <summary>
        /// Receives the raw value of every changed characteristic. If it is null, changes are
        /// dropped.
        /// </summary>
        private Action<byte[]> _handleIncomingPiclPacketData;
        /// <summary>
        /// Completed on every Disconnected state, whatever request is current.
        /// </summary>
        private BleDisconnectRequest _bleDisconnectRequest;
        /// <summary>
        /// The single pending request that the callbacks match by type.
        /// </summary>
        private BleRequest _currentRequest;
        private object _callbackLock = new object();

        /// <summary>
        /// Write-only. Replacing the request means a late callback for the previous operation finds
        /// a different type and is ignored.
        /// </summary>
        internal Droid.BleRequests.AndroidBleRequest BleRequest
        {
            set
            {
                lock (_callbackLock)
                {
                    _currentRequest = value;
                }
            }
        }

        public BleDeviceEventHandler(BleDisconnectRequest bleDisconnectRequest, Action<byte[]> handleIncomingPiclPacketData)
        {
            _bleDisconnectRequest = bleDisconnectRequest;
            _handleIncomingPiclPacketData = handleIncomingPiclPacketData;
        }

        /// <summary>
        /// Connecting and other states are ignored. Connected completes a pending connect request,
        /// successful only when status is Success. Disconnected fails any pending connect request
        /// and then completes the disconnect request.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            lock (_callbackLock)
            {
                base.OnConnectionStateChange(gatt, status, newState);
                var connectRequest = _currentRequest as BleConnectRequest;
                // if state is Connecting, ignore.
                switch (newState)
                {
                    case ProfileState.Connecting:
                        break;
                    case ProfileState.Connected:
                        if (connectRequest != null)
                        {
                            connectRequest.Status = status;
                            connectRequest.State = newState;
                            // _currentRequest is the same object as connectRequest here, already
                            // known to be non-null.
                            _currentRequest.SetWasCompletedSuccessfully(status == GattStatus.Success);
                        }
                        break;
                    case ProfileState.Disconnected:
                        if (connectRequest != null)
                        {
                            connectRequest.Status = status;
                            connectRequest.State = newState;
                            _currentRequest.SetWasCompletedSuccessfully(false);
                        }
                        // The status is recorded before completion so WasOwnershipDisconnect sees
                        // it as soon as IsCompleted is true.
                        _bleDisconnectRequest.Status = status;
                        _bleDisconnectRequest.SetWasCompletedSuccessfully(status == GattStatus.Success);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            lock (_callbackLock)
            {
                base.OnServicesDiscovered(gatt, status);
                var discoverServicesRequest = _currentRequest as DiscoverBleServicesRequest;
                if (discoverServicesRequest != null)
                {
                    // Completes discovery as successful only when status is Success.
                    discoverServicesRequest.SetWasCompletedSuccessfully(status == GattStatus.Success);
                }
            }
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            lock (_callbackLock)
            {
                base.OnCharacteristicWrite(gatt, characteristic, status);
                var characteristicRequest = _currentRequest as BleWriteRequest;
                if (characteristicRequest != null)
                {
                    // The status is kept so WriteCharacteristicValue can return it as an int.
                    characteristicRequest.Status = status;
                    characteristicRequest.SetWasCompletedSuccessfully(status == GattStatus.Success);
                }
            }
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            lock (_callbackLock)
            {
                base.OnCharacteristicChanged(gatt, characteristic);
                // The delegate runs while _callbackLock is held, so a slow handler delays every
                // other callback on this connection.
                var value = characteristic.GetValue();
                if (_handleIncomingPiclPacketData != null)
                {
                    _handleIncomingPiclPacketData(value);
                }
            }
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            lock (_callbackLock)
            {
                base.OnMtuChanged(gatt, mtu, status);
                var request = _currentRequest as BleMtuRequest;
                if (request != null)
                {
                    // The granted MTU is stored before completion, so the waiting connect code
                    // reads it once the wait returns.
                    request.MTU = (uint)mtu;
                    request.Status = status;
                    request.SetWasCompletedSuccessfully(status == GattStatus.Success);
                }
            }
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            lock (_callbackLock)
            {
                base.OnDescriptorWrite(gatt, descriptor, status);
                var request = _currentRequest as BleDescriptorWriteRequest;
                if (request != null)
                {
                    // Completes the descriptor write as successful only when status is Success.
                    request.SetWasCompletedSuccessfully(status == GattStatus.Success);
                }
            }
        }

        #endregion



    }
}
