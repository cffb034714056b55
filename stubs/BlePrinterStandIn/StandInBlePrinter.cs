// Stand-in only (no real printer): a label printer reached over Bluetooth LE. It is a device of the Android host's
// stand-in Bluetooth (BluetoothHost.AddDevice with this peripheral): it advertises the printer service (and the
// number of phones connected to it in its manufacturer data), takes connections and answers on its characteristics:
//   session id  - a phone claims the printer by writing its session GUID (16 bytes, one flag byte); a printer owned
//                 by another GUID refuses the write, the empty GUID frees it
//   PICL request / print job - written in chunks: a routing byte (1 middle, 2 flush, 3 last), the chunk index (16
//                 bits, little-endian), data; a chunk index already received starts over from there (a resend)
//   PICL response - notified in pieces of at most MaxMtu - 3 bytes
// A whole message on the PICL request characteristic is one of: a compact packet (the small printers' own marker,
// JSON property requests by 4-character ID), a PICL packet (answered by the stand-in network printer's protocol
// code), an LZ4-compressed PICL packet (0x8F 0x99, compressed length + 4, plain length, the LZ4 block of the JSON;
// answered compressed the same way, header included), or a job to store ("cV"). A job on the print job
// characteristic is kept; a compact printer then reports "<job id>:Successful" (the job id is the first run of 32
// hex digits in the job, where the app stamps it). Answers leave AnswerDelay after the request, as from a printer.
// The setting BELNENOR_BLE_PRINTERS ("name=address;...") names printers that AddFromSettings puts in range.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using Android.Bluetooth;
using Android.StandIn;
using PrinterStandIn;

namespace BlePrinterStandIn
{
    public sealed class StandInBlePrinter : GattPeripheral, IDisposable
    {
        public static readonly Java.Util.UUID ServiceUuid = Java.Util.UUID.FromString("0000fd1c-0000-1000-8000-00805f9b34fb");
        public static readonly Java.Util.UUID SessionIdUuid = Java.Util.UUID.FromString("fc0018d8-cf12-46be-87b1-cce29b1e6c34");
        public static readonly Java.Util.UUID PrintJobUuid = Java.Util.UUID.FromString("7d9d9a4d-b530-4d13-8d61-e0ff445add19");
        public static readonly Java.Util.UUID PiclRequestUuid = Java.Util.UUID.FromString("a61ae408-3273-420c-a9db-0669f4f23b69");
        public static readonly Java.Util.UUID PiclResponseUuid = Java.Util.UUID.FromString("786af345-1b68-c594-c643-e2867da117e3");
        static readonly Java.Util.UUID ClientConfigUuid = Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        /// <summary>The company id of its manufacturer data (0xFFFF, kept for tests: no company's).</summary>
        public const int ManufacturerId = 0xFFFF;

        static readonly byte[] CompactGuid = { 0x96, 0xC2, 0xF7, 0x4A, 0x1D, 0x21, 0x42, 0x32, 0x86, 0x78, 0x20, 0xEF, 0xE9, 0x7B, 0xC2, 0xD3 };
        static readonly byte[] JsonGuid = { 0xB3, 0xEC, 0x09, 0x9A, 0x22, 0x92, 0x48, 0xFA, 0x83, 0xD0, 0x06, 0x84, 0x0B, 0xC9, 0x91, 0x02 };

        readonly Dictionary<string, string> _compactProperties = new Dictionary<string, string>();
        readonly HashSet<string> _subscribed = new HashSet<string>();
        readonly Dictionary<Java.Util.UUID, List<byte[]>> _chunks = new Dictionary<Java.Util.UUID, List<byte[]>>();
        readonly List<(Java.Util.UUID Characteristic, byte[] Value, bool WithResponse)> _writes = new List<(Java.Util.UUID, byte[], bool)>();
        readonly List<GattLink> _links = new List<GattLink>();
        readonly BlockingCollection<(DateTime Due, Action Action)> _work = new BlockingCollection<(DateTime, Action)>();

        public StandInBlePrinter(string name)
        {
            Name = name;
            Printer = new StandInPrinter();
            // The PICL printer reports the driver its name tells (M611-1234: M611).
            if (new[] { "M611", "S3700", "i7500", "M610", "M710" }.FirstOrDefault(name.Contains) is string driver)
                Printer.Set(PiclIds.FirmwareDriverComponent, PiclIds.DriverName, driver, "Firmware Driver Name");
            var yNumber = StandInPrinterSettings.SubstrateYNumber.TrimStart('Y', 'y');
            // The compact printers' properties by ID; the labels loaded are a 50 mm continuous tape (M21-500-499).
            foreach (var (id, value) in new[]
            {
                ("0001", "MediumAbove"), ("0005", "False"), ("0006", "False"), ("0009", "False"), ("000A", "False"),
                ("000C", "50"), ("000D", "9"), ("000E", "0"), ("000F", "0"), ("0012", "0"), ("0013", "False"),
                ("0014", "False"), ("0015", "False"), ("0016", "80"), ("001C", "False"), ("001F", "False"),
                ("0020", StandInPrinterSettings.FirmwareVersion), ("0021", "False"), ("0024", "True"), ("0025", "False"),
                ("0026", "30"), ("0027", "False"), ("0029", ""), ("002A", "0"), ("004D", yNumber.Length > 0 ? yNumber : "0"),
                ("005A", "False"), ("0061", "False"), ("0066", "False"), ("0085", "False"), ("009D", "0"),
            })
                _compactProperties[id] = value;
            new Thread(Work) { IsBackground = true, Name = "BLE printer " + name }.Start();
        }

        public string Name { get; }

        /// <summary>The PICL printer behind it: its properties, the PICL requests it got and the jobs it keeps.</summary>
        public StandInPrinter Printer { get; }

        /// <summary>The session GUID of the phone that owns the printer (null: nobody).</summary>
        public Guid? Owner { get; set; }

        /// <summary>How long after a request its answer leaves.</summary>
        public TimeSpan AnswerDelay { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>Whether it takes a phone's connection (false: it stays silent and the phone gives up).</summary>
        public bool TakesConnections { get; set; } = true;

        /// <summary>The largest ATT MTU it agrees to.</summary>
        public int Mtu { get; set; } = 247;

        public override int MaxMtu => Mtu;

        public override bool AcceptConnection() => TakesConnections;

        /// <summary>Looks at each write first; a status it returns answers the write instead, and the printer drops it.</summary>
        public Func<Java.Util.UUID, byte[], GattStatus?> WriteFilter { get; set; }

        /// <summary>Every write received, oldest first.</summary>
        public IReadOnlyList<(Java.Util.UUID Characteristic, byte[] Value, bool WithResponse)> Writes
        {
            get
            {
                lock (_writes)
                    return _writes.ToList();
            }
        }

        /// <summary>The links of the phones connected now.</summary>
        public IReadOnlyList<GattLink> Links
        {
            get
            {
                lock (_links)
                    return _links.ToList();
            }
        }

        /// <summary>Puts the printer in range of the phone, advertising the given number of phones connected to it.</summary>
        public BluetoothDevice AddToHost(string address, int activeConnections = 0)
        {
            var manufacturerData = new Dictionary<int, byte[]> { [ManufacturerId] = new byte[] { 0, 0, (byte)((activeConnections & 0x0F) << 2) } };
            return BluetoothHost.AddDevice(Name, address, BluetoothDeviceType.Le, peripheral: this,
                advertisedServices: new[] { ServiceUuid }, manufacturerData: manufacturerData);
        }

        /// <summary>Puts the printers that the setting BELNENOR_BLE_PRINTERS names ("name=address;...") in range.</summary>
        public static IReadOnlyList<StandInBlePrinter> AddFromSettings()
        {
            var printers = new List<StandInBlePrinter>();
            var setting = Environment.GetEnvironmentVariable("BELNENOR_BLE_PRINTERS");
            foreach (var entry in (setting ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('=', 2);
                var printer = new StandInBlePrinter(parts[0].Trim());
                printer.AddToHost(parts[1].Trim());
                printers.Add(printer);
            }
            return printers;
        }

        /// <summary>Sets a compact property; phones that subscribed to it hear the new value.</summary>
        public void SetProperty(string id, string value)
        {
            lock (_compactProperties)
            {
                _compactProperties[id] = value;
                if (!_subscribed.Contains(id))
                    return;
            }
            var answer = CompactAnswer(new[] { id });
            foreach (var link in Links)
                Later(() => Notify(link, answer));
        }

        public string GetProperty(string id)
        {
            lock (_compactProperties)
                return _compactProperties.TryGetValue(id, out var value) ? value : null;
        }

        public void Dispose()
        {
            _work.CompleteAdding();
        }

        public override IEnumerable<BluetoothGattService> CreateServices()
        {
            var service = new BluetoothGattService(ServiceUuid, GattServiceType.Primary);
            service.AddCharacteristic(new BluetoothGattCharacteristic(SessionIdUuid, GattProperty.Write, GattPermission.Write));
            service.AddCharacteristic(new BluetoothGattCharacteristic(PrintJobUuid, GattProperty.Write | GattProperty.WriteNoResponse, GattPermission.Write));
            service.AddCharacteristic(new BluetoothGattCharacteristic(PiclRequestUuid, GattProperty.Write | GattProperty.WriteNoResponse, GattPermission.Write));
            var response = new BluetoothGattCharacteristic(PiclResponseUuid, GattProperty.Notify | GattProperty.Indicate, GattPermission.Read);
            response.AddDescriptor(new BluetoothGattDescriptor(ClientConfigUuid, GattDescriptorPermission.Read | GattDescriptorPermission.Write));
            service.AddCharacteristic(response);
            return new[] { service };
        }

        public override void OnConnected(GattLink link)
        {
            lock (_links)
                _links.Add(link);
        }

        public override void OnDisconnected(GattLink link)
        {
            lock (_links)
                _links.Remove(link);
        }

        public override GattStatus OnCharacteristicWrite(GattLink link, Java.Util.UUID characteristic, byte[] value, bool withResponse)
        {
            lock (_writes)
                _writes.Add((characteristic, value, withResponse));
            if (WriteFilter?.Invoke(characteristic, value) is GattStatus refused)
                return refused;

            if (characteristic.Equals(SessionIdUuid))
                return Claim(value);

            if (value.Length < 3)
                return GattStatus.InvalidAttributeLength;
            byte[] message = null;
            lock (_chunks)
            {
                if (!_chunks.TryGetValue(characteristic, out var chunks))
                    _chunks[characteristic] = chunks = new List<byte[]>();
                var index = value[1] | (value[2] << 8);
                if (index < chunks.Count)
                    chunks.RemoveRange(index, chunks.Count - index);
                chunks.Add(value.AsSpan(3).ToArray());
                if (value[0] == 3)
                {
                    message = chunks.SelectMany(c => c).ToArray();
                    chunks.Clear();
                }
            }
            if (message != null)
            {
                if (characteristic.Equals(PrintJobUuid))
                    ReceiveJob(message);
                else if (characteristic.Equals(PiclRequestUuid))
                    Later(() => Answer(link, message));
            }
            return GattStatus.Success;
        }

        GattStatus Claim(byte[] value)
        {
            if (value.Length < 16)
                return GattStatus.InvalidAttributeLength;
            var guid = new Guid(value.AsSpan(0, 16));
            lock (_links)
            {
                if (guid == Guid.Empty)
                    Owner = null;
                else if (Owner == null || Owner == guid)
                    Owner = guid;
                else
                    return GattStatus.WriteNotPermitted;
            }
            return GattStatus.Success;
        }

        void ReceiveJob(byte[] job)
        {
            Printer.AddJob("ble", job);
            if (!IsCompactPrinter)
                return;
            var id = System.Text.RegularExpressions.Regex.Match(Encoding.ASCII.GetString(job), "[0-9a-fA-F]{32}");
            SetProperty("0029", (id.Success ? id.Value : "Unknown") + ":Successful");
        }

        /// <summary>The small printers (M211, M511, MM100BT) speak the compact packets; the others PICL.</summary>
        bool IsCompactPrinter => Name.Contains("M211") || Name.Contains("M511") || Name.Contains("MM100BT");

        void Answer(GattLink link, byte[] message)
        {
            if (message.Length >= 10 && message[0] == 0x8F && message[1] == 0x99)
            {
                var total = BitConverter.ToInt32(message, 2);
                var plain = new byte[BitConverter.ToInt32(message, 6)];
                LZ4ps.LZ4Codec.Decode32(message, 10, total - 4, plain, 0, plain.Length, true);
                foreach (var answer in Printer.AnswerPicl(Concat(JsonGuid, BitConverter.GetBytes(plain.Length), plain)))
                    Notify(link, Compress(answer));
                return;
            }
            if (message.Length >= 2 && message[0] == 0x63 && message[1] == 0x56)
            {
                Printer.AddJob("ble", message);
                return;
            }
            if (message.Length < 20)
                return;
            if (message.AsSpan(0, 16).SequenceEqual(CompactGuid))
            {
                Notify(link, AnswerCompact(Encoding.UTF8.GetString(message, 20, message.Length - 20)));
                return;
            }
            foreach (var answer in Printer.AnswerPicl(message))
                Notify(link, answer);
        }

        byte[] AnswerCompact(string json)
        {
            var request = JsonNode.Parse(json)?.AsObject();
            var ids = new List<string>();
            if (request?["PropertySetRequests"] is JsonArray sets)
                foreach (var set in sets)
                {
                    var id = (string)set["ID"];
                    lock (_compactProperties)
                        if (_compactProperties.ContainsKey(id))
                            _compactProperties[id] = set["Value"]?.ToString();
                    ids.Add(id);
                }
            if (request?["PropertySubscribeRequests"] is JsonArray subscribes)
                foreach (var subscribe in subscribes)
                {
                    lock (_compactProperties)
                        _subscribed.Add((string)subscribe["ID"]);
                    ids.Add((string)subscribe["ID"]);
                }
            if (request?["PropertyGetRequests"] is JsonArray gets)
                ids.AddRange(gets.Select(g => (string)g["ID"]));
            return CompactAnswer(ids);
        }

        byte[] CompactAnswer(IEnumerable<string> ids)
        {
            var responses = new JsonArray();
            lock (_compactProperties)
                foreach (var id in ids)
                {
                    var known = _compactProperties.TryGetValue(id, out var value);
                    responses.Add(new JsonObject { ["ID"] = id, ["Value"] = value, ["Status"] = known ? "Successful" : "Property Not Found" });
                }
            var json = Encoding.UTF8.GetBytes(new JsonObject { ["PropertyGetResponses"] = responses }.ToJsonString());
            return Concat(CompactGuid, BitConverter.GetBytes(json.Length), json);
        }

        static byte[] Compress(byte[] packet)
        {
            var block = LZ4ps.LZ4Codec.Encode32(packet, 0, packet.Length);
            return Concat(new byte[] { 0x8F, 0x99 }, BitConverter.GetBytes(block.Length + 4), BitConverter.GetBytes(packet.Length), block);
        }

        void Notify(GattLink link, byte[] answer)
        {
            var piece = MaxMtu - 3;
            for (var pos = 0; pos < answer.Length; pos += piece)
                link.Notify(PiclResponseUuid, answer.AsSpan(pos, Math.Min(piece, answer.Length - pos)).ToArray());
        }

        void Later(Action action)
        {
            if (!_work.IsAddingCompleted)
                _work.Add((DateTime.UtcNow + AnswerDelay, action));
        }

        void Work()
        {
            foreach (var (due, action) in _work.GetConsumingEnumerable())
            {
                var wait = due - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"stand-in BLE printer {Name}: {e.Message}");
                }
            }
        }

        static byte[] Concat(params byte[][] parts)
        {
            var all = new byte[parts.Sum(p => p.Length)];
            var pos = 0;
            foreach (var p in parts)
            {
                Array.Copy(p, 0, all, pos, p.Length);
                pos += p.Length;
            }
            return all;
        }
    }
}
