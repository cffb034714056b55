using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using BelneNor.Tests.App;
using BelneNor.Tests.Full;
using BelneNor.Tests.MonitoringEngine;
using BelneNor.Tests.Udf;
using CymeNia.UDF;
using SkiaSharp;
using Xunit;

namespace BelneNor.Tests.Printers;

/// <summary>
/// A label file that says IsPromptAtPrint, handed to the app by another app, asks for its prompted values and
/// prints them to the stand-in printer.
/// </summary>
[Collection("Android host")]
public class PromptAtPrintJobTests
{
    /// <summary>
    /// The label the app saved with its two texts, one above the other: written with the texts as they are, and as a
    /// prompt-at-print label whose texts are empty placeholders prompted for in turn.
    /// </summary>
    static void WritePromptAtPrintLabel(string saved, string plain, string promptAtPrint)
    {
        UdfTestServices.Register();
        Dictionary<string, string> headers;
        Design design;
        using (var stream = File.OpenRead(saved))
            design = new UdfSerializer().Deserialize(stream, out headers);
        var texts = design.FirstSide.LabelEntities.OfType<RichTextEntity>().ToList();
        for (var i = 0; i < texts.Count; i++)
        {
            texts[i].Height /= 2;
            texts[i].Position = new PointF(texts[i].Position.X, texts[i].Position.Y + (float)texts[i].Height * i);
        }
        using (var stream = File.Create(plain))
            new UdfSerializer().Serialize(stream, design, headers);
        for (var i = 0; i < texts.Count; i++)
        {
            texts[i].SetIsPlaceholder(true);
            texts[i].SetTemplatePrompt("Prompt " + (i + 1));
            texts[i].SetProperty("TEMPLATE_PROMPT_ORDER", i + 1);
            texts[i].Value.Text = "";
        }
        headers["IsPromptAtPrint"] = "True";
        using (var stream = File.Create(promptAtPrint))
            new UdfSerializer().Serialize(stream, design, headers);
    }

    /// <summary>The page a print job holds: its one layer's bitmap, as sent (base64 of LZ4) and decoded.</summary>
    internal static (string Sent, SKBitmap Bitmap) Page(PrinterStandIn.PrintJob job)
    {
        var sent = JsonDocument.Parse(job.JsonBlocks()[1]).RootElement.GetProperty("Pages").GetProperty("Layers")[0].GetProperty("Bitmap").GetString();
        var lz4 = Convert.FromBase64String(sent);
        var bmp = new byte[1 << 20];
        var length = LZ4ps.LZ4Codec.Decode32(lz4, 0, lz4.Length, bmp, 0, bmp.Length, false);
        return (sent, SKBitmap.Decode(bmp.AsSpan(0, length).ToArray()));
    }

    /// <summary>The dark dots of a page in its upper or lower half.</summary>
    internal static int Dark(SKBitmap page, bool lower) => Enumerable.Range(lower ? page.Height / 2 : 0, page.Height / 2)
        .Sum(y => Enumerable.Range(0, page.Width).Count(x => page.GetPixel(x, y).Red < 128));

    [Fact]
    public void ALabelHandedInThatPromptsAtPrintAsksForEachValueAndPrintsTheValuesTyped()
    {
        using var scope = new StandInPrinterScope();
        PrinterJobTests.LoadSupply(scope.Printer);
        using var phone = PrinterJobTests.PhoneFindingThePrinter();
        // the printer set up; a blank label with the texts CABLE and ROOM saved as Cable
        phone.Run([.. PrinterJobTests.SetUpWifiPrinter, .. PrinterJobTests.Done,
            "tap \"Blank\"", "wait 3000", "tap \"ic_add_white_24dp\"", "wait 1000", "tap \"Text\"", "wait 1000", "type \"Text\" CABLE",
            "tap \"BoxView\"", "wait 1000", "tap \"fab_add\"", "wait 1000", "tap \"Text\"", "wait 1000", "type \"Text\" ROOM",
            "tap \"BoxView\"", "wait 1000", "tap \"ic_more_vert_white\"", "tap \"Save file\"", "wait \"SaveLabelPopup\"",
            "type \"New label 1.BWS\" Cable", "tap \"OK\"", "wait \"Changes saved\""]);
        WritePromptAtPrintLabel(Path.Combine(phone.UserFiles, "Cable.BWS"), Path.Combine(phone.Folder, "Plain.bws"), Path.Combine(phone.Folder, "Prompted.bws"));

        // Prompted.bws handed in: CABLE typed for prompt 1, printed with prompt 2 left empty, then ROOM typed for prompt 2 (a
        // prompt is tapped, its value typed, the input closed) and printed again; then Plain.bws printed from the editor.
        var output = phone.Run("wait 3000", "intent view Prompted.bws", "wait \"Prompt 2\"", "show", "tap 6", "wait 1000", "type 15 CABLE", "tap 13", "wait 1000",
            "tap \"Preview\"", "wait 1500", "tap \"fab_print\"", "wait 4000", "tap \"Content\"",
            "wait 1000", "tap 10", "wait 1000", "type 15 ROOM", "tap 13", "wait 1000", "show", "tap \"Preview\"",
            "wait 1500", "tap \"fab_print\"", "wait 4000", "intent view Plain.bws", "wait \"Plain.bws\"", "tap \"fab_print\"", "wait 4000");

        var asked = Phone.Screen(output, "show");
        Assert.Contains("--- BelneNor.Pages.PromptAtPrintPage", asked);
        Assert.Contains("Label \"Prompt 1\"", asked);
        Assert.Contains("Label \"Prompt 2\"", asked);
        Assert.Contains("[7] Entry \"CABLE\"", Phone.Screen(output, "show", 2));
        Assert.Contains("[11] Entry \"ROOM\"", Phone.Screen(output, "show", 2));
        Assert.True(scope.Printer.WaitForJobs(3, TimeSpan.FromSeconds(5)), output);
        var (emptyRoom, typed, plain) = (Page(scope.Printer.Jobs[0]), Page(scope.Printer.Jobs[1]), Page(scope.Printer.Jobs[2]));
        // prompt 2 left empty: the app prints the label with its text blank
        Assert.Equal(0, Dark(emptyRoom.Bitmap, lower: true));
        Assert.Equal(Dark(plain.Bitmap, lower: false), Dark(emptyRoom.Bitmap, lower: false));
        Assert.True(Dark(plain.Bitmap, lower: true) > 100);
        // both typed: the page the label of those texts prints
        Assert.Equal(plain.Sent, typed.Sent);
    }

    [Fact]
    public void AFlagInTextRowsHandedInThatPromptsAtPrintAndFixedBeforePrintingPrintsTheRectangleByItsBottomEndThere()
    {
        using var scope = new StandInPrinterScope();
        foreach (var (name, value) in new[] { ("Substrate Part Number", "M6-1-FP"), ("Substrate Y Number", "160101"), ("Substrate Width", "1000"), ("Substrate Height", "3500") })
            scope.Printer.SetByName(name, value);
        using var phone = PrinterJobTests.PhoneFindingThePrinter();
        var design = EditorJobTests.CableFlagWithDuplicateEndsSaved(phone, out var headers, [.. PrinterJobTests.SetUpWifiPrinter, .. PrinterJobTests.Done]);
        EditorJobTests.InTextRowsWithARectangleByTheBottomEnd(design);
        headers["IsPromptAtPrint"] = "True";
        using (var stream = File.Create(Path.Combine(phone.Folder, "Rows.bws")))
            new UdfSerializer().Serialize(stream, design, headers);

        // handed in and printed from its preview: the error panel's Fix, which prints
        phone.Run("wait 3000", "intent view Rows.bws", "wait \"Rows.bws\"", "tap \"Preview\"", "wait 1500", "tap \"fab_print\"",
            "wait \"Fix\"", "tap \"Fix\"", "wait 4000");

        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(5)));
        var lower = Dark(Page(scope.Printer.Jobs[0]).Bitmap, lower: true);
        Assert.True(lower > 1000, $"the rectangle printed by the bottom end ({lower} dark dots in the lower half)");
    }

    [Fact]
    public void AScanFillingTheLastPromptWithAutoPrintOnPrintsTheScannedValueOnceTheErrorPanelsFixIsTapped()
    {
        var reader = new TcpListener(IPAddress.Loopback, 6734); // the phone's own reader service
        reader.Start();
        try
        {
            using var scope = new StandInPrinterScope();
            PrinterJobTests.LoadSupply(scope.Printer);
            using var phone = PrinterJobTests.PhoneFindingThePrinter();
            // the printer set up; a blank label with the text CABLE saved as Cable
            phone.Run([.. PrinterJobTests.SetUpWifiPrinter, .. PrinterJobTests.Done, .. PrinterJobTests.BlankLabelWithCableSaved]);
            // its text prompted at print, and a bar sticking out past the label's right edge at its top
            Design design;
            Dictionary<string, string> headers;
            using (var stream = File.OpenRead(Path.Combine(phone.UserFiles, "Cable.BWS")))
                design = new UdfSerializer().Deserialize(stream, out headers);
            var text = design.FirstSide.LabelEntities.OfType<RichTextEntity>().Single();
            (text.Value.Text, headers["IsPromptAtPrint"]) = ("", "True");
            text.SetIsPlaceholder(true);
            text.SetTemplatePrompt("Prompt 1");
            design.FirstSide.AddLabelEntity(design.FirstSide.CreateRectangle(new RectangleF(1.3f, 0, 0.4f, 0.05f)), 0);
            using (var stream = File.Create(Path.Combine(phone.Folder, "Scanned.bws")))
                new UdfSerializer().Serialize(stream, design, headers);
            phone.Settings["BELNENOR_ANDROID_MANUFACTURER"] = "SoltaLin";
            phone.Settings["BELNENOR_NUR_TAGS"] = "ROOM";
            phone.Settings["BELNENOR_NUR_TRIGGER_MS"] = "3000";

            // handed in, its prompt's input opened: the reader's trigger scans ROOM into it, which prints (auto print is on)
            // and shows the error panel for the bar; its Fix
            var output = phone.Run("wait 3000", "intent view Scanned.bws", "wait \"Prompt 1\"", "tap 6", "wait \"Fix\"", "tap \"Fix\"", "wait 2000");

            Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(5)), output);
            var lower = Dark(Page(scope.Printer.Jobs[0]).Bitmap, lower: true);
            Assert.True(lower > 100, $"ROOM printed ({lower} dark dots in the lower half)");
        }
        finally
        {
            reader.Stop();
        }
    }
}
