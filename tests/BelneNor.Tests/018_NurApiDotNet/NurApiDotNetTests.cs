/*
 * Tests the NurApi USB, BLE and integrated-reader transports and their discovery against the
 * Android host's simulated USB and Bluetooth devices. The static constructor sets the host
 * manufacturer and calls Support.Init once, before the class is first used, so the transport
 * registry and discovery know each scheme. Tests attach devices through UsbHost or BluetoothHost,
 * then either run discovery for a fixed time or connect a transport. They detach or clear the
 * devices afterwards so the next test starts from an empty host. Discover and WaitFor are
 * time-based helpers, and UartReader plays the device side of a BLE reader.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Android.Bluetooth;
using Android.StandIn;
using NurApiDotNet;
using NurApiDotNet.Exceptions;
using Xunit;

namespace BelneNor.Tests.Rfid
{
    /// <summary>
    /// 018's transports and discoveries, joined as the app joins them: Support.Init registers them with NurApi's
    /// core, and they run against the Android host's stand-in devices.
    /// </summary>
    [Collection("Android host")]
    public class NurApiDotNetTests
    {
        /// <summary>
        /// UUIDs of the service and the two characteristics UartReader publishes. Notifications
        /// sent on NusTx reach the transport, and Cccd is the standard descriptor a client writes
        /// to switch notifications on.
        /// </summary>
        static readonly Java.Util.UUID NusService = Java.Util.UUID.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        static readonly Java.Util.UUID NusRx = Java.Util.UUID.FromString("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        static readonly Java.Util.UUID NusTx = Java.Util.UUID.FromString("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        static readonly Java.Util.UUID Cccd = Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        static NurApiDotNetTests()
        {
            // The integrated reader is registered only on the maker's own devices.
            AndroidHost.Manufacturer = "SoltaLin";
            // The manufacturer is set first so that Init sees it when it registers the integrated
            // reader.
            NurApiDotNet.Android.Support.Init(global::Android.App.Application.Context);
        }

        /// <summary>A reader over BLE: the Nordic UART service, keeping each write it receives.</summary>
        sealed class UartReader : GattPeripheral
        {
            /// <summary>
            /// A BlockingCollection lets the test wait for each write with a timeout.
            /// </summary>
            public readonly BlockingCollection<byte[]> Writes = new BlockingCollection<byte[]>();
            /// <summary>
            /// Set when the transport connects; the BLE test uses it to send notifications back.
            /// </summary>
            public GattLink Link;

            public override IEnumerable<BluetoothGattService> CreateServices()
            {
                var service = new BluetoothGattService(NusService, GattServiceType.Primary);
                service.AddCharacteristic(new BluetoothGattCharacteristic(NusRx, GattProperty.Write | GattProperty.WriteNoResponse, GattPermission.Write));
                var tx = new BluetoothGattCharacteristic(NusTx, GattProperty.Notify, GattPermission.Read);
                // The notify characteristic carries the writable descriptor a client uses to
                // enable notifications.
                tx.AddDescriptor(new BluetoothGattDescriptor(Cccd, GattDescriptorPermission.Write));
                service.AddCharacteristic(tx);
                return new[] { service };
            }

            public override void OnConnected(GattLink link) => Link = link;

            public override GattStatus OnCharacteristicWrite(GattLink link, Java.Util.UUID characteristic, byte[] value, bool withResponse)
            {
                // Records every write whatever characteristic it targets, and always answers
                // success.
                Writes.Add(value);
                return GattStatus.Success;
            }
        }

        /// <summary>
        /// Starts discovery for one scheme, sleeps for the given time, stops, and returns a copy of
        /// everything reported. Adding to the list and copying it take the same lock, in case
        /// reports arrive on another thread.
        /// </summary>
        static List<NurDeviceDiscoveryEventArgs> Discover(string scheme, int millis)
        {
            var found = new List<NurDeviceDiscoveryEventArgs>();
            EventHandler<NurDeviceDiscoveryEventArgs> handler = (s, e) => { lock (found) found.Add(e); };
            NurDeviceDiscovery.Start(handler, scheme);
            Thread.Sleep(millis);
            // Stop is given the same handler instance that was passed to Start.
            NurDeviceDiscovery.Stop(handler);
            lock (found)
                return found.ToList();
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or time runs out, then checks once more, so
        /// a change right at the deadline still counts.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int millis = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(millis);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Only the first two vendor and product pairs are reported; changing either id alone hides
        /// the device.
        /// </summary>
        [Theory]
        [InlineData(0x4E6, 0x112, true)]
        [InlineData(0xE05, 0x911, true)]
        [InlineData(0x4E6, 0x1234, false)]
        [InlineData(0x1234, 0x112, false)]
        public void UsbDiscoveryReportsOnlyKnownVendorAndProductIds(int vendorId, int productId, bool reported)
        {
            var device = UsbHost.Attach(vendorId, productId, "Reader", new UsbFunction());
            try
            {
                var found = Discover("usb", 1500);

                // A matching report must be visible, use the usb scheme, carry the device name as
                // its path (leading slashes trimmed on both sides) and be named Reader followed by
                // the device id.
                Assert.Equal(reported, found.Any(f => f.Visible && f.Uri.Scheme == "usb" && f.Uri.AbsolutePath.TrimStart('/') == device.DeviceName.TrimStart('/')
                    && f.Uri.GetQueryParam("name") == $"Reader {device.DeviceId}"));
            }
            finally
            {
                UsbHost.Detach(device);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UsbPermissionRequestHandsOnTheUsersAnswer(bool userAllows)
        {
            var device = UsbHost.Attach(0x4E6, 0x112, "Reader", new UsbFunction());
            // The host answers the permission request with this value.
            UsbHost.UserGrantsPermission = userAllows;
            try
            {
                var answer = new TaskCompletionSource<bool>();
                // TrySetResult keeps only the first answer if the callback runs more than once.
                NurApiDotNet.Android.NurApiUSBDevicePermissionRequest.Request(new Uri($"usb://1254{device.DeviceName}?name=Reader"), granted => answer.TrySetResult(granted));

                Assert.True(answer.Task.Wait(5000));
                Assert.Equal(userAllows, answer.Task.Result);
            }
            finally
            {
                // Restored so later tests get permission again.
                UsbHost.UserGrantsPermission = true;
                UsbHost.Detach(device);
            }
        }

        [Fact]
        public void UsbTransportWithoutPermissionRaisesPermissionException()
        {
            var device = UsbHost.Attach(0x4E6, 0x112, "Reader", new UsbFunction());
            try
            {
                var nur = new NurApi();
                // No permission was requested for this device, so Connect throws and the status
                // stays Disconnected.
                Assert.Throws<NurApiPermissionException>(() => nur.Connect(new Uri($"usb://1254{device.DeviceName}?name=Reader")));
                Assert.Equal(NurTransportStatus.Disconnected, nur.ConnectionStatus);
            }
            finally
            {
                UsbHost.Detach(device);
            }
        }

        /// <summary>
        /// Attaches a reader, requests permission and waits up to 5 s for the answer. Whether the
        /// device ends up permitted depends on UsbHost.UserGrantsPermission, since the answer
        /// itself is ignored.
        /// </summary>
        static global::Android.Hardware.Usb.UsbDevice AttachPermitted(UsbFunction function, global::Android.Hardware.Usb.UsbInterface[] interfaces = null)
        {
            var device = UsbHost.Attach(0x4E6, 0x112, "Reader", function, interfaces);
            var done = new ManualResetEventSlim();
            NurApiDotNet.Android.NurApiUSBDevicePermissionRequest.Request(new Uri($"usb://1254{device.DeviceName}"), _ => done.Set());
            Assert.True(done.Wait(5000));
            return device;
        }

        [Fact]
        public void UsbTransportCarriesBytesOverTheBulkEndpointsAndDisconnectsOnDetach()
        {
            var function = new UsbFunction();
            var device = AttachPermitted(function);
            // Created straight from the registry instead of through NurApi, so the test calls the
            // transport's own methods.
            var transport = NurTransportRegistry.Create("usb");
            var received = new BlockingCollection<byte[]>();
            var states = new BlockingCollection<NurTransportStatus>();
            transport.TransportDataReceived += (s, data) => received.Add(data);
            transport.TransportStatusChanged += (s, state) => states.Add(state);
            var uri = new Uri($"usb://1254{device.DeviceName}?name=Reader");

            transport.CheckPermissions(uri);
            transport.Connect(uri);
            Assert.Equal(NurTransportStatus.Connected, transport.GetStatus());

            // Only the first 3 of the 4 bytes are sent, as the length argument says, and they
            // arrive at the device as a single transfer.
            Assert.Equal(3, transport.WriteData(new byte[] { 0xA5, 1, 2, 9 }, 3));
            Assert.Equal(new byte[] { 0xA5, 1, 2 }, function.Received.Single());

            // Bytes the device sends come up through TransportDataReceived unchanged.
            function.Send(new byte[] { 0xA5, 7, 7 });
            Assert.True(received.TryTake(out var data, 5000));
            Assert.Equal(new byte[] { 0xA5, 7, 7 }, data);

            // The status change after detaching can arrive later, so WaitFor polls for
            // Disconnected.
            UsbHost.Detach(device);
            Assert.True(WaitFor(() => transport.GetStatus() == NurTransportStatus.Disconnected));
        }

        [Fact]
        public void UsbDeviceWithoutADataInterfaceIsNotConnected()
        {
            // Gives the device only a communications interface with one interrupt endpoint, and no
            // data interface.
            var commOnly = new[] { new global::Android.Hardware.Usb.UsbInterface(0, global::Android.Hardware.Usb.UsbClass.Comm, new global::Android.Hardware.Usb.UsbEndpoint(0x83, global::Android.Hardware.Usb.UsbAddressing.XferInterrupt)) };
            var device = AttachPermitted(new UsbFunction(), commOnly);
            try
            {
                var transport = NurTransportRegistry.Create("usb");
                var states = new List<NurTransportStatus>();
                transport.TransportStatusChanged += (s, state) => states.Add(state);
                var uri = new Uri($"usb://1254{device.DeviceName}");

                transport.CheckPermissions(uri);
                transport.Connect(uri);

                // Connect returns without throwing, but Connected is never raised and the status
                // ends as Disconnected.
                Assert.DoesNotContain(NurTransportStatus.Connected, states);
                Assert.Equal(NurTransportStatus.Disconnected, transport.GetStatus());
            }
            finally
            {
                UsbHost.Detach(device);
            }
        }

        [Fact]
        public void BleDiscoveryReportsOnlyAdvertisersWithTheReadersManufacturerData()
        {
            // Manufacturer data is keyed by id. Only the first device has a non-empty payload
            // under this key; the second has no manufacturer data and the third an empty payload.
            var mfr = new Dictionary<int, byte[]> { [0x04E6] = new byte[] { 1 } };
            BluetoothHost.AddDevice("EXA51 R", "00:11:AA:BB:CC:01", BluetoothDeviceType.Le, bonded: true, advertisedServices: new[] { NusService }, manufacturerData: mfr);
            BluetoothHost.AddDevice("Other R", "00:11:AA:BB:CC:02", BluetoothDeviceType.Le, advertisedServices: new[] { NusService });
            BluetoothHost.AddDevice("Short R", "00:11:AA:BB:CC:03", BluetoothDeviceType.Le, advertisedServices: new[] { NusService }, manufacturerData: new Dictionary<int, byte[]> { [0x04E6] = new byte[0] });
            try
            {
                // Distinct folds repeated reports of one device into a single URI.
                var found = Discover("ble", 2500).Select(f => f.Uri.AbsoluteUri).Distinct().ToList();

                // The address loses its colons and is lower-cased, the name is URL-escaped, and
                // bonded=true is added for the paired device.
                Assert.Equal(new[] { "ble://0011aabbcc01/?name=EXA51%20R&bonded=true" }, found);
            }
            finally
            {
                BluetoothHost.Clear();
            }
        }

        [Fact]
        public void BleDiscoveryAlsoReportsPairedExaDevicesThatDoNotAdvertise()
        {
            // Neither device advertises; only the paired reader named EXA31 Pocket is reported,
            // and the paired Headset is not.
            BluetoothHost.AddDevice("EXA31 Pocket", "00:11:AA:BB:CC:11", BluetoothDeviceType.Le, bonded: true);
            BluetoothHost.AddDevice("Headset", "00:11:AA:BB:CC:12", BluetoothDeviceType.Le, bonded: true);
            try
            {
                var found = Discover("ble", 1500).Select(f => f.Uri.AbsoluteUri).Distinct().ToList();

                Assert.Equal(new[] { "ble://0011aabbcc11/?name=EXA31%20Pocket&bonded=true" }, found);
            }
            finally
            {
                BluetoothHost.Clear();
            }
        }

        [Fact]
        public void BleTransportSendsInTwentyByteChunksAndPassesNotificationsOn()
        {
            var reader = new UartReader();
            BluetoothHost.AddDevice("EXA51 R", "00:11:AA:BB:CC:21", BluetoothDeviceType.Le, bonded: true, peripheral: reader);
            var transport = NurTransportRegistry.Create("ble");
            try
            {
                var received = new BlockingCollection<byte[]>();
                transport.TransportDataReceived += (s, data) => received.Add(data);

                transport.Connect(new Uri("ble://0011aabbcc21?name=EXA51%20R"));
                // Connect can return before the link is up, so the test waits for Connected.
                Assert.True(WaitFor(() => transport.GetStatus() == NurTransportStatus.Connected));

                // 50 bytes in 20-byte chunks split as 20 + 20 + 10.
                var packet = Enumerable.Range(0, 50).Select(i => (byte)i).ToArray();
                Assert.Equal(50, transport.WriteData(packet, 50));
                var chunks = new List<byte[]>();
                // Collects writes until all 50 bytes have arrived or a 5 s wait for the next one
                // fails.
                while (chunks.Sum(c => c.Length) < 50 && reader.Writes.TryTake(out var chunk, 5000))
                    chunks.Add(chunk);
                Assert.Equal(new[] { 20, 20, 10 }, chunks.Select(c => c.Length));
                Assert.Equal(packet, chunks.SelectMany(c => c));

                // A notification sent from the reader's side must reach TransportDataReceived
                // unchanged.
                Assert.True(reader.Link.Notify(NusTx, new byte[] { 0xA5, 0, 3 }));
                Assert.True(received.TryTake(out var data, 5000));
                Assert.Equal(new byte[] { 0xA5, 0, 3 }, data);
            }
            finally
            {
                // The transport is disposed before the devices are cleared from the host.
                transport.Dispose();
                BluetoothHost.Clear();
            }
        }

        [Theory]
        [InlineData("ble://0011aabbcc?name=x")]
        [InlineData("ble://0011aabbccddee?name=x")]
        public void BleTransportRefusesAnAddressThatIsNotSixBytes(string uri)
        {
            var transport = NurTransportRegistry.Create("ble");

            var ex = Assert.ThrowsAny<Exception>(() => transport.Connect(new Uri(uri)));
            Assert.StartsWith("Invalid BLE uri", ex.Message);
        }

        [Fact]
        public void IntegratedReaderIsFoundAndReachedOverItsLocalSocket()
        {
            // Listens on loopback at the integrated reader's local socket port, with the test
            // playing the reader.
            var listener = new TcpListener(IPAddress.Loopback, 6734);
            listener.Start();
            try
            {
                var found = Discover("int", 1500);
                // Takes the first reported device whose name contains Integrated.
                var uri = found.First(f => f.Uri.GetQueryParam("name").Contains("Integrated")).Uri;

                var nur = new NurApi();
                nur.Connect(uri);
                // Accepting here shows that NurApi opened a TCP connection to the listener.
                using var reader = listener.AcceptTcpClient();

                Assert.Equal(NurTransportStatus.Connected, nur.ConnectionStatus);
                nur.Disconnect();
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
