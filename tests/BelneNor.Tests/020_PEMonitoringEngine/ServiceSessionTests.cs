using System.Text;
using PE.MonitoringEngine;
using static PE.MonitoringEngine.Protocol.PICL.Constants;
using PrinterStandIn;
using Xunit;

namespace BelneNor.Tests.MonitoringEngine;

/// <summary>
/// Sessions of the monitoring service with the stand-in printer, as the printer services start them.
/// </summary>
[Collection("Android host")]
public class ServiceSessionTests
{
    [Theory]
    [InlineData("1.0.106500", false)]
    [InlineData("1.0.105000", true)]
    public async Task A_picl_session_boots_subscribes_and_prints_on_the_print_port(string firmware, bool subscribesToAll)
    {
        using var scope = new StandInPrinterScope(statusPort: 0);
        scope.Printer.Set(PiclIds.FirmwareDriverComponent, PiclIds.FirmwareVersion, firmware);

        var started = await scope.Service.StartService(new TcpConnectionContext("127.0.0.1", scope.Printer.Port), false, true, "M611");

        Assert.True(started);
        Assert.Equal(SessionState.FullyConnected, scope.Service.ServiceState);
        Assert.Equal(firmware, scope.Service.FirmwareVersionNumber);
        Assert.Equal(StandInPrinterSettings.SerialNumber, scope.Service.PrinterSerialNumber);
        Assert.Equal(300, scope.Service.DotsPerInch);
        Assert.Contains(scope.Service.GetLatestBidiProperties(), p => p.EqualTo(PICLProperties.FirmwareVersion) && p.Value == firmware);
        var requests = scope.Printer.Requests;
        Assert.Contains("PropertyGetRequests", requests[0]);
        Assert.Equal(subscribesToAll, requests[1].Contains("\"SubscribeAllCurrentAndNewProperties\":true"));
        Assert.Equal(!subscribesToAll, requests[1].Contains("PropertySubscribeRequests"));

        var printData = Encoding.ASCII.GetBytes("print data");
        Assert.True(scope.Service.SendPrintData(printData, null, null, 1));
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(10)));
        Assert.Equal(printData, scope.Printer.Jobs[0].Data);
    }

    [Fact]
    public async Task A_bmp_session_reads_the_status_block_and_a_job_stored_on_the_printer_is_acknowledged()
    {
        using var scope = new StandInPrinterScope("BMP61", statusPort: 0);
        scope.Printer.Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstratePartNumber, "M6-12-423");

        var started = await scope.Service.StartService(new TcpConnectionContext("127.0.0.1", scope.Printer.Port), false, false, "BMP61");

        Assert.True(started);
        Assert.Equal("M6-12-423", scope.Service.GetLatestBMPBidiProperties().PartNumber);
        Assert.Equal(StandInPrinterSettings.FirmwareVersion, scope.Service.FirmwareVersionNumber);

        var printData = Encoding.ASCII.GetBytes("label data");
        Assert.True(scope.Service.SendPrintData(printData, "Doc1", "RXL0000-1111-222-3333333", 3));
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(10)));
        var json = "{\"SubstratePart\":\"RXL0000-1111-222\",\"NumberOfPages\":3}";
        var expected = new byte[] { 0x63, 0x56 }.Concat(Encoding.ASCII.GetBytes("Doc1")).Append((byte)0)
            .Concat(BitConverter.GetBytes(json.Length)).Concat(BitConverter.GetBytes(printData.Length))
            .Concat(Encoding.ASCII.GetBytes(json)).Concat(printData).ToArray();
        Assert.Equal(expected, scope.Printer.Jobs[0].Data);
    }
}
