// Stand-in for Mono.Android's Android.Bluetooth.BluetoothGatt: a GATT client link to the stand-in peripheral of
// the device (Android.StandIn.GattPeripheral). Every operation answers through the callback on the Bluetooth
// thread, after the call has returned, as on a phone.
namespace Android.Bluetooth
{
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        const int ConnectTimeoutMillis = 3000;
        const GattStatus GattError = (GattStatus)133;

        readonly BluetoothGattCallback _callback;
        readonly Android.OS.Handler _handler = new Android.OS.Handler(Android.StandIn.BluetoothHost.CallbackLooper);
        List<BluetoothGattService> _services = new List<BluetoothGattService>();
        volatile bool _connected;
        volatile bool _closed;
        Android.StandIn.GattLink _link;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            _callback = callback;
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services => _services;

        internal bool IsConnected => _connected && !_closed;

        void Answer(Action<BluetoothGattCallback> call)
        {
            _handler.Post(() =>
            {
                if (!_closed)
                    call(_callback);
            });
        }

        internal void StartConnect()
        {
            var peripheral = Device.Peripheral;
            if (Android.StandIn.BluetoothHost.Enabled && Device.InRange && peripheral != null && peripheral.AcceptConnection())
            {
                _link = new Android.StandIn.GattLink(this);
                _handler.PostDelayed(() =>
                {
                    if (_closed)
                        return;
                    _connected = true;
                    peripheral.OnConnected(_link);
                    _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
                }, 50);
            }
            else
            {
                _handler.PostDelayed(() =>
                {
                    if (!_closed)
                        _callback.OnConnectionStateChange(this, GattError, ProfileState.Disconnected);
                }, ConnectTimeoutMillis);
            }
        }

        public bool Connect()
        {
            if (_closed || _connected)
                return false;
            StartConnect();
            return true;
        }

        public void Disconnect()
        {
            // Android's disconnect also cancels a connection attempt still in progress; here it
            // just returns, and a pending attempt still completes.
            if (!_connected)
                return;
            _connected = false;
            Device.Peripheral?.OnDisconnected(_link);
            Answer(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        /// <summary>Called by the peripheral's side: the link drops with the given status.</summary>
        internal void DropLink(GattStatus status)
        {
            if (!_connected)
                return;
            _connected = false;
            Device.Peripheral?.OnDisconnected(_link);
            Answer(c => c.OnConnectionStateChange(this, status, ProfileState.Disconnected));
            var intent = new Android.Content.Intent(BluetoothDevice.ActionAclDisconnected);
            intent.PutExtra(BluetoothDevice.ExtraDevice, Device);
            Android.App.Application.Context.SendBroadcast(intent);
        }

        public void Close()
        {
            if (_connected)
            {
                _connected = false;
                Device.Peripheral?.OnDisconnected(_link);
            }
            _closed = true;
            Device.Forget(this);
        }

        public bool DiscoverServices()
        {
            if (!IsConnected)
                return false;
            // The list is replaced at once, before the callback runs; Android clears it when
            // discovery starts and fills it just before OnServicesDiscovered.
            _services = Device.Peripheral.CreateServices().ToList();
            Answer(c => c.OnServicesDiscovered(this, GattStatus.Success));
            return true;
        }

        public BluetoothGattService GetService(Java.Util.UUID uuid) => _services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (characteristic == null || !IsConnected)
                return false;
            characteristic.NotificationsEnabled = enable;
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            // No busy check here: Android refuses a new read or write while another still awaits
            // its callback, but this stub accepts any number at once.
            if (characteristic == null || !IsConnected || characteristic.GetValue() == null)
                return false;
            if ((characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0)
                return false;
            var value = characteristic.GetValue();
            var status = Device.Peripheral.OnCharacteristicWrite(_link, characteristic.Uuid, value, characteristic.WriteType == GattWriteType.Default);
            Answer(c => c.OnCharacteristicWrite(this, characteristic, status));
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic == null || !IsConnected || (characteristic.Properties & GattProperty.Read) == 0)
                return false;
            var value = Device.Peripheral.OnCharacteristicRead(_link, characteristic.Uuid);
            Answer(c =>
            {
                characteristic.SetValue(value);
                c.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.ReadNotPermitted);
            });
            return true;
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (descriptor == null || !IsConnected || descriptor.GetValue() == null)
                return false;
            var status = Device.Peripheral.OnDescriptorWrite(_link, descriptor.Characteristic?.Uuid, descriptor.Uuid, descriptor.GetValue());
            Answer(c => c.OnDescriptorWrite(this, descriptor, status));
            return true;
        }

        public bool RequestMtu(int mtu)
        {
            if (!IsConnected)
                return false;
            var agreed = Math.Max(23, Math.Min(mtu, Device.Peripheral.MaxMtu));
            Answer(c => c.OnMtuChanged(this, agreed, GattStatus.Success));
            return true;
        }

        public bool ReadRemoteRssi()
        {
            if (!IsConnected)
                return false;
            var rssi = Device.Rssi;
            Answer(c => c.OnReadRemoteRssi(this, rssi, GattStatus.Success));
            return true;
        }

        /// <summary>Called by the peripheral's side: a notification or indication of a characteristic's new value.</summary>
        internal bool Notify(Java.Util.UUID characteristicUuid, byte[] value)
        {
            if (!IsConnected)
                return false;
            var characteristic = _services.Select(s => s.GetCharacteristic(characteristicUuid)).FirstOrDefault(c => c != null);
            if (characteristic == null || !characteristic.NotificationsEnabled)
                return false;
            var copy = value.ToArray();
            Answer(c =>
            {
                characteristic.SetValue(copy);
                c.OnCharacteristicChanged(this, characteristic);
            });
            return true;
        }
    }
}
