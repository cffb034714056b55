// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanResult.
namespace Android.Bluetooth.LE
{
    public sealed class ScanResult : Java.Lang.Object, Android.OS.IParcelable
    {
        internal ScanResult(BluetoothDevice device, ScanRecord scanRecord, int rssi)
        {
            Device = device;
            ScanRecord = scanRecord;
            Rssi = rssi;
        }

        public BluetoothDevice Device { get; }
        public ScanRecord ScanRecord { get; }
        public int Rssi { get; }
        /// <summary>
        /// Always true here, where Android reads it from the advertisement.
        /// </summary>
        public bool IsConnectable => true;
    }
}
