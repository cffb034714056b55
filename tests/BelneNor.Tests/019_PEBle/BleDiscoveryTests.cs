/*
 * Checks BLE discovery at two levels against devices added to BluetoothHost. The theory runs one
 * scan through BleDiscoveryProvider with a Collector as the sink, keeps only reports for the
 * device it added, and compares the driver, connection token and protocol flags for each name. The
 * fact drives the static BleDiscoveryService through a BlePrinterScope: one notification per
 * session until the list is read, null for an unknown session, and nothing left after Stop. Both
 * classes share the Android host collection, so xUnit runs them one after another, never in
 * parallel.
 */
using Android.Bluetooth;
using Android.StandIn;
using PE.Ble;
using PE.Ble.Droid;
using PE.PrinterServices;
using Xunit;

namespace BelneNor.Tests.Ble;

/// <summary>
/// BLE discovery: the Android scan keeps advertisers of the printer service, names them by the model in their name
/// (with the protocol that model speaks), and BleDiscoveryService keeps the BLE printer models and tells the app.
/// </summary>
[Collection("Android host")]
public class BleDiscoveryTests
{
    /// <summary>
    /// The added device advertises this service UUID or nothing; the M211 row without it expects no
    /// report, so the scan keeps only advertisers of it.
    /// </summary>
    static readonly Java.Util.UUID PrinterService = Java.Util.UUID.FromString("0000fd1c-0000-1000-8000-00805f9b34fb");

    /// <summary>
    /// Receives scan batches, keeps only the entries for Name and ends the scan once that device is
    /// reported.
    /// </summary>
    sealed class Collector : IDiscoveredBleDevices
    {
        public readonly List<BleGenericPrinterInformation> Found = new List<BleGenericPrinterInformation>();
        public readonly TaskCompletionSource<bool> Stopped = new TaskCompletionSource<bool>();
        public string Name;

        public void HandleDiscoveredBleDevices(BleDevice[] bleDevices, BleGenericPrinterInformation[] informationAboutBleDevices)
        {
            // Locked so that batches from separate callbacks don't interleave in Found; the filter
            // drops any other device in range.
            lock (Found)
                Found.AddRange(informationAboutBleDevices.Where(i => i.InitialPrinterName == Name));
            // Completing Stopped lets the scan end early; rows whose device is never reported rely
            // on the 1500 argument to end it.
            if (bleDevices.Any(d => d.Name == Name))
                Stopped.TrySetResult(true);
        }
    }

    [Theory]
    [InlineData("M611-0201", true, 5, "M611", true, false, false)]
    [InlineData("M710-0202", true, 0, "M710", false, true, false)]
    [InlineData("M511-0203", true, 0, "M511", false, false, true)]
    [InlineData("Headset-0204", true, 0, null, false, false, false)]
    [InlineData("M211-0205", false, 0, null, false, false, false)]
    public void A_scan_reports_printer_service_advertisers_by_the_model_in_their_name(string name, bool advertisesService, int activeConnections, string driver, bool picl, bool bmp, bool copies)
    {
        const string address = "00:11:22:33:66:01";
        // The last manufacturer byte carries the active connection count from bit 2 up, over the
        // fixed bits 0x41: for 5 it is 20 | 65 = 85 (0x55), and for 0 it is 0x41.
        BluetoothHost.AddDevice(name, address, BluetoothDeviceType.Le,
            advertisedServices: advertisesService ? new[] { PrinterService } : null,
            manufacturerData: new Dictionary<int, byte[]> { [0xFFFF] = new byte[] { 0, 0, (byte)(activeConnections << 2 | 0x41) } });
        // The device is removed in finally, so a failed assertion doesn't leave the address on the
        // host for later tests.
        try
        {
            var collector = new Collector { Name = name };

            new BleDiscoveryProvider(global::Android.App.Application.Context).ScanForBleDevices(collector, collector.Stopped, 1500);

            var found = collector.Found.FirstOrDefault();
            // Rows with a null driver pass whether no entry came back or an entry came back
            // without a driver.
            Assert.Equal(driver, found?.DriverName);
            if (found != null)
            {
                // The connection token is the Bluetooth address the device was added with.
                Assert.Equal(address, found.ConnectionToken);
                Assert.Equal((picl, bmp, copies, activeConnections), (found.IsPiclEnabled, found.IsBmpProtocol, found.SupportsCopiesAndCollating, found.ActiveConnections));
            }
        }
        finally
        {
            BluetoothHost.RemoveDevice(address);
        }
    }

    [Fact]
    public void Discovery_tells_the_app_once_until_it_reads_the_list_and_refuses_an_old_session()
    {
        using var scope = new BlePrinterScope("M211-0206", "00:11:22:33:66:02");
        var sessions = new List<Guid>();
        var told = new SemaphoreSlim(0);
        // Each notification records its session and releases told once; Start itself is waited on
        // for up to 5 s.
        BleDiscoveryService.Start(session => { lock (sessions) sessions.Add(session); told.Release(); }).Wait(5000);
        try
        {
            Assert.True(told.Wait(5000));
            // No second notification comes within 2.5 s: the service tells the app once, then
            // waits for the list to be read.
            Assert.False(told.Wait(2500));
            var session = sessions.Single();
            var printers = BleDiscoveryService.QueryDiscoveredDevices(session);

            Assert.Equal("M211", printers.Single(p => p.InitialPrinterName == "M211-0206").DriverName);
            // Reading the list re-arms the notification, so another one arrives.
            Assert.True(told.Wait(5000));
            // A session that was never handed out gets null, not an empty list.
            Assert.Null(BleDiscoveryService.QueryDiscoveredDevices(Guid.NewGuid()));
        }
        finally
        {
            Assert.True(BleDiscoveryService.Stop().Wait(5000));
        }
        // After Stop, the device found during the session is no longer kept.
        Assert.Null(BleDiscoveryService.GetDiscoveredDevice("M211-0206"));
    }
}
