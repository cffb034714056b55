/*
 * Renders designs with Type1DirectPrintProcessor into JSON print jobs and checks their blocks: a
 * header, then one block per page. Options builds print options for M61-FLAG-1 and a printer made
 * from the given PrinterInformation. Render writes the job to memory, and PageLayers takes each
 * page's first-layer bitmap so that page order can be compared with labels rendered alone. The
 * last test finds a printer through NetworkHost, prints to it, and compares the bytes received
 * with the bytes sent.
 */
using System.Drawing;
using System.Text.Json;
using BelneNor.Tests.LabelPartsDb;
using BelneNor.Tests.MonitoringEngine;
using BelneNor.Tests.Renderers;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.Printing;
using CymeNia.UDF;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.Printing;
using PE.Renderers;
using PrinterStandIn;
using Xunit;

namespace BelneNor.Tests.Printing;

/// <summary>
/// Print jobs as the app makes them: a design rendered by the direct print processor into a JSON print
/// job for the print options, and sent to the stand-in printer.
/// </summary>
[Collection("Android host")]
public class PrintJobTests
{
    /// <summary>Two labels: label 0 holds a small frame, label 1 a large one.</summary>
    static Region TwoLabelDesign()
    {
        Region region = RenderTestServices.NewRegion();
        // The frames differ in size, so the two labels render to different bitmaps.
        region.AddLabelEntity(MakeCoreEntities.CreateRectangle(region, new RectangleF(0.1f, 0.1f, 0.3f, 0.2f)), 0);
        region.AddLabelEntity(MakeCoreEntities.CreateRectangle(region, new RectangleF(0.1f, 0.1f, 0.8f, 1.2f)), 1);
        return region;
    }

    static PrintOptions Options(PrinterInformation info, Action<PrintOptions> set = null)
    {
        var options = new PrintOptions
        {
            SelectedPrinter = DI.Container.GetInstance<IPrinterFactory>().CreatePrinter(info),
            LabelPartInfo = PartsFixture.Load().GetLabelPartByName("M61-FLAG-1"),
            DocumentName = "Flags",
            EndOfJobCutOption = EndOfJobCutOption.EndOfJob,
        };
        // The changes from set run after the fixed settings, so they override them. DocumentName
        // becomes the header's JobName, and the part's name becomes SubstratePart.
        set?.Invoke(options);
        return options;
    }

    static byte[] Render(PrinterInformation info, PrintOptions options, Region region)
    {
        var output = new MemoryStream();
        new Type1DirectPrintProcessor().Print(options, info, region, DI.Container.GetInstance<IDrawingContextFactory>(), output,
            new PrinterLengthInfo { xUPI = 300, yUPI = 300 });
        return output.ToArray();
    }

    static WifiPrinterInformation StandInInfo(int port) => new WifiPrinterInformation
    {
        Name = "M611-StandIn", DriverName = "M611", IsPiclEnabled = true, PiclConnectionContext = new TcpConnectionContext("127.0.0.1", port),
    };

    /// <summary>The bitmap of each page's first layer, in page order.</summary>
    static List<string> PageLayers(IReadOnlyList<string> blocks) =>
        blocks.Skip(1).Select(b => JsonDocument.Parse(b).RootElement.GetProperty("Pages").GetProperty("Layers")[0].GetProperty("Bitmap").GetString()).ToList();

    /// <summary>
    /// Page order is given by design label index, with two copies per label. Without collation, a
    /// label's copies are adjacent (0,0,1,1). With collation, the set repeats (0,1,0,1). The range
    /// from label 2 back to 1 prints label 2's copies first (1,1,0,0).
    /// </summary>
    [Theory]
    [InlineData(LabelsToPrint.AllLabels, false, new[] { 0, 0, 1, 1 })]
    [InlineData(LabelsToPrint.AllLabels, true, new[] { 0, 1, 0, 1 })]
    [InlineData(LabelsToPrint.Ranges, false, new[] { 1, 1, 0, 0 })]
    public void A_job_holds_one_page_per_label_printed_in_the_order_of_the_options_and_ranges(LabelsToPrint labelsToPrint, bool collate, int[] expectedLabels)
    {
        using var scope = new StandInPrinterScope(statusPort: 0, register: RenderTestServices.Register);
        var info = StandInInfo(scope.Printer.Port);
        Region design = TwoLabelDesign();
        // The bitmap each label prints as, from a job of that label alone.
        var labelLayers = new[] { 1, 2 }.Select(label => PageLayers(PrintJob.ReadJsonBlocks(Render(info, Options(info, o =>
        {
            // A one-label range yields a single page, and Single enforces that. Range labels 1 and
            // 2 give design labels 0 and 1.
            o.LabelsToPrint = LabelsToPrint.Ranges;
            o.PrintRanges.Add(new PrintRange { StartLabel = label, EndLabel = label });
        }), TwoLabelDesign()))).Single()).ToList();

        var blocks = PrintJob.ReadJsonBlocks(Render(info, Options(info, o =>
        {
            o.LabelsToPrint = labelsToPrint;
            o.CopiesToPrint = CopiesToPrint.UserLabelCopies;
            o.LabelCopies = 2;
            o.Collate = collate;
            // Labels 2 back to 1, each twice.
            o.PrintRanges.Add(new PrintRange { StartLabel = 2, EndLabel = 1, LabelCopies = 2 });
        }), design));

        using var header = JsonDocument.Parse(blocks[0]);
        Assert.Equal("Flags", header.RootElement.GetProperty("JobName").GetString());
        // Four pages: two labels with two copies each, in any order.
        Assert.Equal(4, header.RootElement.GetProperty("NumberOfPages").GetInt32());
        Assert.Equal("M61-FLAG-1", header.RootElement.GetProperty("SubstratePart").GetString());
        Assert.Equal("Cut;2", header.RootElement.GetProperty("UserPostPrintOperation").GetString());
        // If the two bitmaps were equal, the order check below would pass for any order.
        Assert.NotEqual(labelLayers[0], labelLayers[1]);
        Assert.Equal(expectedLabels.Select(label => labelLayers[label]), PageLayers(blocks));
    }

    [Fact]
    public void A_page_of_two_labels_has_something_to_print_when_only_its_first_label_does()
    {
        Region design = RenderTestServices.NewRegion();
        design.PageProperties.HorizontalQty = 2;
        design.AddLabelEntity(MakeCoreEntities.CreateRectangle(design, new RectangleF(0.1f, 0.1f, 0.3f, 0.2f)), 0);
        EntityBase unprinted = MakeCoreEntities.CreateRectangle(design, new RectangleF(0.1f, 0.1f, 0.3f, 0.2f));
        unprinted.CanPrint = false;
        design.AddLabelEntity(unprinted, 1);

        // Label 1's only entity has CanPrint false, so label 0 alone must make the page printable.
        var page = new DirectPageContent(new PrintOptions(), design, null) { LabelSet = new List<int> { 0, 1 } };

        Assert.True(page.ContainsPrintEntities());
    }

    [Fact]
    public async Task A_design_printed_to_a_printer_found_on_the_wifi_network_reaches_the_stand_in_printer()
    {
        using var scope = new StandInPrinterScope(register: RenderTestServices.Register);
        global::Android.StandIn.NetworkHost.Clear();
        global::Android.StandIn.NetworkHost.AddService(new global::Android.StandIn.NetworkService("M611-StandIn", "_pdl-datastream._tcp.", "127.0.0.1", 9102));
        // Continuations run apart from the discovery callback, and TrySetResult ignores any later
        // discovery.
        var discovered = new TaskCompletionSource<PrinterInformation>(TaskCreationOptions.RunContinuationsAsynchronously);
        var wifi = new PE.PrinterServices.Droid.WifiPrinterServices(global::Android.App.Application.Context);
        wifi.PrinterDiscovered += (s, found) => discovered.TrySetResult(found);
        PrinterInformation info;
        try
        {
            wifi.StartPrinterDiscovery();
            // Fails if the ten-second delay finishes first. Result then reads an already completed
            // task.
            Assert.Same(discovered.Task, await Task.WhenAny(discovered.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            info = discovered.Task.Result;
        }
        finally
        {
            // Runs even when discovery fails, so no service stays registered for later tests.
            wifi.StopPrinterDiscovery();
            global::Android.StandIn.NetworkHost.Clear();
        }
        PrintOptions options = Options(info);
        Region design = RenderTestServices.NewRegion();
        design.AddLabelEntity(MakeCoreEntities.CreateRichText(design, new PointF(0.1f, 0.1f), "A1"), 0);

        byte[] job = Render(info, options, design);
        // The document name is null here, yet JobName is still Flags, because the name travels
        // inside the job bytes.
        var result = await options.SelectedPrinter.PrintToPrinter(new MemoryStream(job), null, options.SubstratePart, options.TotalLabelCount);

        Assert.True(result.ReturnCode, result.Exception?.ToString());
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(10)));
        Assert.Equal(job, scope.Printer.Jobs[0].Data);
        var blocks = scope.Printer.Jobs[0].JsonBlocks();
        using var header = JsonDocument.Parse(blocks[0]);
        Assert.Equal("Flags", header.RootElement.GetProperty("JobName").GetString());
        Assert.Equal(1, header.RootElement.GetProperty("NumberOfPages").GetInt32());
        // A header block plus the one page block.
        Assert.Equal(2, blocks.Count);
        Assert.Equal(SessionState.FullyConnected, scope.Service.ServiceState);
    }
}
