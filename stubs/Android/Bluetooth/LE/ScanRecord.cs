// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanRecord: what a device advertises.
namespace Android.Bluetooth.LE
{
    public sealed class ScanRecord : Java.Lang.Object
    {
        readonly Dictionary<int, byte[]> _manufacturerData;

        internal ScanRecord(string deviceName, IList<Java.Util.UUID> serviceUuids, IDictionary<int, byte[]> manufacturerData)
        {
            DeviceName = deviceName;
            // An advertisement with no services gives an empty list here, where Android gives
            // null.
            ServiceUuids = serviceUuids.Select(u => new Android.OS.ParcelUuid(u)).ToList();
            _manufacturerData = new Dictionary<int, byte[]>(manufacturerData);
        }

        public string DeviceName { get; }

        public IList<Android.OS.ParcelUuid> ServiceUuids { get; }

        public Android.Util.SparseArray ManufacturerSpecificData
        {
            get
            {
                var array = new Android.Util.SparseArray();
                foreach (var kv in _manufacturerData)
                    array.Put(kv.Key, new Java.Lang.Object());
                return array;
            }
        }

        public byte[] GetManufacturerSpecificData(int manufacturerId) => _manufacturerData.TryGetValue(manufacturerId, out var data) ? data.ToArray() : null;

        /// <summary>The raw advertisement: length-type-value structures (flags, complete name, 128-bit services, manufacturer data).</summary>
        public byte[] GetBytes()
        {
            var bytes = new List<byte> { 2, 0x01, 0x06 };
            if (DeviceName != null)
            {
                var name = System.Text.Encoding.UTF8.GetBytes(DeviceName);
                bytes.Add((byte)(name.Length + 1));
                bytes.Add(0x09);
                bytes.AddRange(name);
            }
            foreach (var uuid in ServiceUuids)
            {
                var guid = Guid.Parse(uuid.ToString()).ToByteArray(true);
                Array.Reverse(guid);
                bytes.Add(17);
                bytes.Add(0x07);
                bytes.AddRange(guid);
            }
            foreach (var kv in _manufacturerData)
            {
                bytes.Add((byte)(kv.Value.Length + 3));
                bytes.Add(0xFF);
                bytes.Add((byte)(kv.Key & 0xFF));
                bytes.Add((byte)(kv.Key >> 8));
                bytes.AddRange(kv.Value);
            }
            return bytes.ToArray();
        }
    }
}
