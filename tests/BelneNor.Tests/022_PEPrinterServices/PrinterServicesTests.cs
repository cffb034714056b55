using System.Net;
using System.Net.Sockets;
using System.Text;
using Android.StandIn;
using BelneNor.Tests.MonitoringEngine;
using CymeNia.Common;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.PrinterServices.Droid;
using PrinterStandIn;
using Xunit;

namespace BelneNor.Tests.PrinterServices;

/// <summary>
/// Finding printers on the Wi-Fi network (network service discovery through the Android host) and printing
/// to them through the printers the app's factory makes.
/// </summary>
[Collection("Android host")]
public class PrinterServicesTests
{
    const string PrinterServiceType = "_pdl-datastream._tcp.";

    /// <summary>Discovers until the service named <paramref name="awaited"/> is resolved; returns every printer found.</summary>
    static async Task<List<PrinterInformation>> Discover(string awaited, params NetworkService[] services)
    {
        NetworkHost.Clear();
        foreach (var service in services)
            NetworkHost.AddService(service);
        var found = new List<PrinterInformation>();
        var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var wifi = new WifiPrinterServices(global::Android.App.Application.Context);
        wifi.PrinterDiscovered += (s, info) =>
        {
            lock (found)
                found.Add(info);
            if (info.Name == awaited)
                done.TrySetResult(true);
        };
        try
        {
            wifi.StartPrinterDiscovery();
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            lock (found)
                return found.ToList();
        }
        finally
        {
            wifi.StopPrinterDiscovery();
            NetworkHost.Clear();
        }
    }

    [Fact]
    public async Task A_printer_found_on_the_wifi_network_prints_to_the_stand_in_printer()
    {
        using var scope = new StandInPrinterScope();

        var found = await Discover("M611-StandIn", new NetworkService("M611-StandIn", PrinterServiceType, "127.0.0.1", 9102));
        var info = Assert.IsType<WifiPrinterInformation>(Assert.Single(found));
        var printer = DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(info);
        var printData = Encoding.ASCII.GetBytes("a label");
        var result = await printer.PrintToPrinter(new MemoryStream(printData), "Label Print Document", "", 1);

        Assert.True(result.ReturnCode, result.Exception?.ToString());
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(10)));
        Assert.Equal(printData, scope.Printer.Jobs[0].Data);
        Assert.Equal(SessionState.FullyConnected, scope.Service.ServiceState);
    }

    /// <summary>A stream that gives at most four bytes a read, as a file or network stream may.</summary>
    sealed class FourBytesAReadStream(byte[] data) : MemoryStream(data)
    {
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 4));
    }

    [Fact]
    public async Task Print_data_read_from_a_stream_in_pieces_reaches_the_printer_whole()
    {
        using var scope = new StandInPrinterScope(statusPort: 0);
        var info = new WifiPrinterInformation { Name = "M611-StandIn", DriverName = "M611", IsPiclEnabled = true, PiclConnectionContext = new TcpConnectionContext("127.0.0.1", scope.Printer.Port) };
        var printData = Encoding.ASCII.GetBytes("a label of some length");

        var result = await DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(info).PrintToPrinter(new FourBytesAReadStream(printData), "Doc", "", 1);

        Assert.True(result.ReturnCode, result.Exception?.ToString());
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(10)));
        Assert.Equal(printData, scope.Printer.Jobs[0].Data);
    }

    [Theory]
    [InlineData("i7500-01", "i7500", 9102, true)]
    [InlineData("BMP51-01", "BMP51(53)", 9101, false)]
    public async Task Wifi_discovery_takes_the_model_from_the_service_name_and_ignores_other_services(string serviceName, string driverName, int port, bool isPicl)
    {
        var found = await Discover(serviceName,
            new NetworkService("Office printer", PrinterServiceType, "127.0.0.1", 631),
            new NetworkService(serviceName, PrinterServiceType, "127.0.0.1", 9100));

        var info = Assert.IsType<WifiPrinterInformation>(Assert.Single(found));
        Assert.Equal(driverName, info.DriverName);
        Assert.Equal(isPicl, info.IsPiclEnabled);
        Assert.Equal(!isPicl, info.IsBmpProtocol);
        Assert.Equal("127.0.0.1", info.IpAddress);
        Assert.Equal(9100, info.Port);
        var context = Assert.IsType<TcpConnectionContext>(info.PiclConnectionContext);
        Assert.Equal(new TcpConnectionContext("127.0.0.1", port), context);
    }

    [Fact]
    public async Task A_refused_connection_comes_back_as_a_failed_print_with_its_exception()
    {
        using var scope = new StandInPrinterScope(statusPort: 0);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var info = new WifiPrinterInformation { Name = "M611-Gone", DriverName = "M611", IsPiclEnabled = true, PiclConnectionContext = new TcpConnectionContext("127.0.0.1", closedPort) };

        var result = await DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(info).PrintToPrinter(new MemoryStream(new byte[] { 1 }), "Doc", "", 1);

        Assert.False(result.ReturnCode);
        Assert.NotNull(result.Exception);
        Assert.Equal(SessionState.Disconnected, scope.Service.ServiceState);
        Assert.Empty(scope.Printer.Jobs);
    }

    [Theory]
    [InlineData("False", "M6-12-423")]
    [InlineData("True", null)]
    public async Task The_part_info_comes_from_the_printers_substrate_properties_unless_it_flags_them_invalid(string isInvalid, string expectedPart)
    {
        using var scope = new StandInPrinterScope(statusPort: 0);
        scope.Printer.Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstratePartNumber, "M6-12-423");
        scope.Printer.Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstrateYNumber, "Y1234");
        scope.Printer.Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstrateIsInvalid, isInvalid);
        var info = new WifiPrinterInformation { Name = "M611-StandIn", DriverName = "M611", IsPiclEnabled = true, PiclConnectionContext = new TcpConnectionContext("127.0.0.1", scope.Printer.Port) };

        var partInfo = await DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(info).GetPartInfo();

        Assert.Equal(expectedPart, partInfo?.PartName);
        Assert.Equal(expectedPart == null ? null : "Y1234", partInfo?.YNumber);
    }
}
