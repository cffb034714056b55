// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanFilter: matches an advertisement by service, name or address.
namespace Android.Bluetooth.LE
{
    public sealed class ScanFilter : Java.Lang.Object
    {
        Android.OS.ParcelUuid _serviceUuid;
        string _deviceName;
        string _deviceAddress;

        ScanFilter()
        {
        }

        /// <summary>
        /// Only service, name and address are compared here, while Android's filter can also
        /// compare manufacturer and service data, which this builder cannot set.
        /// </summary>
        internal bool Matches(BluetoothDevice device, ScanRecord record)
        {
            if (_serviceUuid != null && !record.ServiceUuids.Contains(_serviceUuid))
                return false;
            if (_deviceName != null && record.DeviceName != _deviceName)
                return false;
            if (_deviceAddress != null && device.Address != _deviceAddress)
                return false;
            return true;
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly ScanFilter _filter = new ScanFilter();

            public Builder SetServiceUuid(Android.OS.ParcelUuid serviceUuid) { _filter._serviceUuid = serviceUuid; return this; }
            public Builder SetDeviceName(string deviceName) { _filter._deviceName = deviceName; return this; }
            public Builder SetDeviceAddress(string deviceAddress) { _filter._deviceAddress = deviceAddress; return this; }
            public ScanFilter Build() => _filter;
        }
    }
}
