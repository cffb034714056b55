using System.Text;
using Android.Bluetooth;
using Android.StandIn;
using BelneNor.Tests.MonitoringEngine;
using CymeNia.Common;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.PrinterServices.Droid;
using Xunit;

namespace BelneNor.Tests.PrinterServices;

/// <summary>
/// Printers paired over Bluetooth: how the bonded devices become printer records, and a print over a
/// classic link (RFCOMM) to the stand-in printer.
/// </summary>
[Collection("Android host")]
public class BluetoothPrinterServicesTests
{
    [Theory]
    [InlineData("BMP53-0001", BluetoothDeviceType.Classic, 0x1F00, nameof(BluetoothPrinterInformation), "BMP51(53)")]
    [InlineData("M611-LE", BluetoothDeviceType.Le, 0x1F00, nameof(BleGenericPrinterInformation), "M611")]
    [InlineData("Label maker", BluetoothDeviceType.Classic, 0x0680, nameof(BluetoothUnknownPrinterInformation), "i5300")]
    [InlineData("Headset", BluetoothDeviceType.Classic, 0x0404, null, null)]
    public void Bonded_devices_become_printers_by_name_and_unknown_ones_by_their_printer_class(string name, BluetoothDeviceType type, int deviceClass, string expectedRecord, string expectedDriver)
    {
        const string address = "00:11:22:33:44:01";
        BluetoothHost.AddDevice(name, address, type, bonded: true, deviceClass: deviceClass);
        try
        {
            var services = new BluetoothPrinterServices(global::Android.App.Application.Context);

            var found = services.GetBondedDevices("i5300", true).Where(p => p.Name == name).ToList();

            Assert.Equal(expectedRecord, found.SingleOrDefault()?.GetType().Name);
            Assert.Equal(expectedDriver, found.SingleOrDefault()?.DriverName);
        }
        finally
        {
            BluetoothHost.RemoveDevice(address);
        }
    }

    [Fact]
    public async Task A_bonded_printer_prints_over_its_rfcomm_link_in_segments()
    {
        using var scope = new StandInPrinterScope(statusPort: 0);
        const string address = "00:11:22:33:44:55";
        BluetoothHost.AddDevice("M611-BT", address, BluetoothDeviceType.Classic, bonded: true, rfcommEndpoint: $"127.0.0.1:{scope.Printer.Port}");
        try
        {
            var info = new BluetoothPrinterServices(global::Android.App.Application.Context).BondedDevices.Single(p => p.Name == "M611-BT");
            var printer = DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(info);
            var printData = Encoding.ASCII.GetBytes("print data over rfcomm");

            var result = await printer.PrintToPrinter(new MemoryStream(printData), "Label Print Document", "", 1);

            Assert.True(result.ReturnCode, result.Exception?.ToString());
            Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(10)));
            Assert.Equal("rfcomm", scope.Printer.Jobs[0].Channel);
            Assert.Equal(printData, scope.Printer.Jobs[0].Data);
            Assert.Equal(PrinterStandIn.StandInPrinterSettings.SerialNumber, scope.Service.PrinterSerialNumber);
        }
        finally
        {
            BluetoothHost.RemoveDevice(address);
        }
    }
}
