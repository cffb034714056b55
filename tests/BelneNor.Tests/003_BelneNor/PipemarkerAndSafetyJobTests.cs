using System.Text;
using System.Text.Json;
using BelneNor.Tests.Full;
using BelneNor.Tests.MonitoringEngine;
using BelneNor.Tests.Printers;
using PrinterStandIn;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// Jobs through the program as it starts: pipe markers and arrow tape, and safety labels, from the home
/// page's apps that the maintenance presets offer.
/// </summary>
[Collection("Android host")]
public class PipemarkerAndSafetyJobTests
{
    /// <summary>The first run: the policy accepted, the app used without a printer, the maintenance presets chosen.</summary>
    static readonly string[] FirstRun = { "wait 2000", "type 2 me@example.com", "tap 6", "wait 3000", "tap 4", "tap 4", "wait 2000", "tap 7", "tap 11", "wait 1000", "tap 9" };

    static string[] Then(params string[] commands) => FirstRun.Concat(commands).ToArray();

    static string Saved(Phone phone, string name)
        => Encoding.Latin1.GetString(File.ReadAllBytes(Directory.GetFiles(phone.Folder, name, SearchOption.AllDirectories).Single()));

    [Fact]
    public void PipeMarkerAndArrowTapeAreMadeFromTheStandardsContentsAndSaved()
    {
        using var phone = new Phone();

        // A content the standard lacks, then hydrochloric acid on a 2 1/2 - 6 in pipe, 2 copies, a second legend; an
        // arrow tape for flammable fluids; the file saved from the list's menu.
        var output = phone.Run(Then("tap 6", "wait 2000", "tap 7", "type 7 blowdown boiler", "type 7 hydrochloric", "tap 8", "tap 9",
            "tap 3", "wait 1000", "tap 17", "tap 6", "tap 12", "type 7 TO TANK 4", "tap 1", "wait 500",
            "tap 7", "tap 6", "tap 8", "tap 20", "wait 1000", "tap 1", "wait 500",
            "tap 2", "tap 13", "type 1 Plant pipes", "tap 3", "wait 1000"));

        Assert.Contains("Label \"No matches found\"", output);
        Assert.Contains("Entry \"hydrochloric\"\n  CollectionView 1 items", output); // each content listed once
        var file = Saved(phone, "Plant pipes.BWS");
        Assert.Contains("\"FirstLegendLine\":\"HYDROCHLORIC ACID\",\"SecondLegendLine\":\"TO TANK 4\"", file);
        Assert.Contains("\"TapeColor\":\"Color [A=255, R=255, G=130, B=0]\"", file); // toxic and corrosive: orange
        Assert.Contains("\"PipemarkerWidth\":\"2.25\"", file);
        Assert.Contains("\"NumberOfCopies\":\"2\",\"AppType\":\"UsPipemarker\"", file);
        Assert.Contains("\"PipemarkerOrArrowTape\":\"ArrowTape\"", file);
        Assert.Contains("\"TapeColor\":\"Color [A=255, R=255, G=220, B=0]\"", file); // flammable: yellow
    }

    [Theory]
    // hydrochloric acid on a 2 1/2 - 6 in pipe
    [InlineData(16, new[] { "wait 1000", "type 7 hydrochloric", "tap 8", "tap 9", "tap 3" })]
    // an arrow tape for flammable fluids
    [InlineData(25, new[] { "tap 6", "tap 8", "tap 20", "wait 1000" })]
    public void CopiesTypedBelowOneAreNotTaken(int copies, string[] marker)
    {
        using var phone = new Phone();

        // 0, 3 and -3 typed into the copies popup in turn; the file saved
        var output = phone.Run(Then(["tap 6", "wait 2000", "tap 7", .. marker,
            $"tap {copies}", "type 1 0", "wait 500", $"tap {copies}", "type 1 3", "wait 500", $"tap {copies}", "type 1 -3", "wait 500",
            "tap 1", "wait 500", "tap 2", "tap 13", "type 1 Plant pipes", "tap 3", "wait 1000"]));

        Assert.Contains($"[{copies}] VerticalStackLayout\n      Label \"1\"", Phone.Screen(output, "wait 500"));
        Assert.Contains("\"NumberOfCopies\":\"3\"", Saved(phone, "Plant pipes.BWS"));
    }

    [Fact]
    public void SafetyLabelIsMadeFromTheChosenLayoutWithHeaderSymbolAndText()
    {
        using var phone = new Phone();

        // Two text boxes beside a symbol on the left; both lines typed, the danger header and a symbol chosen; saved under a name typed.
        phone.Run(Then("tap 7", "wait 2000", "tap 13", "wait 500", "tap 2", "tap 14", "wait 1500",
            "tap 7", "wait 1000", "tap 25", "type 21 HIGH VOLTAGE", "tap 20", "wait 500",
            "tap 8", "wait 500", "type 21 KEEP OUT", "tap 20", "wait 500",
            "tap 9", "wait 800", "tap 29", "wait 500", "tap 6", "wait 1000", "tap 24", "wait 800",
            "tap 18", "wait 1500", "tap 23", "wait 1000", "type 1 Panel B", "tap 3", "wait 1000"));

        var file = Saved(phone, "Panel B.BWS");
        Assert.Contains("FullHeaderLeftSvgRightText_2", file);
        Assert.Contains("HIGH VOLTAGE", file);
        Assert.Contains("KEEP OUT", file);
        Assert.Contains("BelneNor.SVG.SA002.svg", file);
        Assert.Contains("BelneNor.SVG.SafetyHighVoltage.svg", file);
    }

    [Fact]
    public void SafetyLabelTakesAGermanAndAFrenchSignalWordSavedAndReopened()
    {
        using var phone = new Phone();

        // The signal word language set to Deutsch, DANGER (ANSI) chosen, saved as Gefahr; then Français, WARNING (ANSI),
        // saved as Attention; Gefahr reopened from the recent files and its menu opened.
        var output = phone.Run(Then("tap 7", "wait 2000", "tap 2", "tap 14", "wait 1500", "tap 8", "wait 1000", "tap 19", "wait 1000",
            "tap 30", "wait 1000", "tap 26", "wait 1000", "tap 17", "wait 1000", "tap 22", "wait 1000", "type 1 Gefahr", "tap 3", "wait 1000",
            "tap 2", "wait 500", "tap 8", "wait 1000", "tap 19", "wait 1000", "tap 39", "wait 1000", "tap 36", "wait 1000",
            "tap 17", "wait 1000", "tap 24", "wait 1000", "type 1 Attention", "tap 3", "wait 1000", "tap 2", "wait 500",
            "tap 13", "wait 1500", "tap \"Gefahr.BWS\"", "wait 3000", "tap 17", "wait 1000"));

        Assert.DoesNotContain("Error when trying to set a safety header image", output);
        Assert.Contains("BelneNor.SVG.GE004.svg", Saved(phone, "Gefahr.BWS"));
        Assert.Contains("BelneNor.SVG.SB008.svg", Saved(phone, "Attention.BWS"));
        Assert.Matches("^--- BelneNor.Pages.SafetyEditorPage[^>]*Label \"Gefahr.BWS\"", Phone.LastScreen(output));
    }

    /// <summary>The printer stand-in set up on the first run, with the supply given loaded; the maintenance presets chosen.</summary>
    static string[] PrintingOn(params string[] commands) => [.. PrinterJobTests.SetUpWifiPrinter, "tap \"Done\"", "wait 3000",
        "tap \"Maintenance and mechanical\"", "tap \"Start labeling\"", "wait 1000", "tap \"Got it\"", .. commands];

    /// <summary>The printed job's header and its pages.</summary>
    static (JsonElement Header, List<JsonElement> Pages) Printed(StandInPrinterScope scope, string output)
    {
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(5)), output);
        var blocks = Assert.Single(scope.Printer.Jobs).JsonBlocks().Select(b => JsonDocument.Parse(b).RootElement).ToList();
        return (blocks[0], blocks.Where(b => b.TryGetProperty("PageNumber", out _)).ToList());
    }

    [Fact]
    public void PipeMarkerIsPrintedFromItsEditorOnThePipeMarkerSupply()
    {
        using var scope = new StandInPrinterScope();
        scope.Printer.SetByName("Substrate Part Number", "M6C-2250-PM-OR");
        scope.Printer.SetByName("Substrate Y Number", "4136871");
        scope.Printer.SetByName("Substrate Width", "2250");
        using var phone = PrinterJobTests.PhoneFindingThePrinter();

        // hydrochloric acid on a 2 1/2 - 6 in pipe, 2 copies, printed from the marker's editor
        var output = phone.Run(PrintingOn("tap \"Pipe marker\"", "wait 2000", "tap 7", "wait 1000", "type 7 hydrochloric", "tap 8", "tap \"fab_edit\"",
            "wait 1000", "tap \"64 - 152 mm\"", "wait 1000", "tap 17", "tap \"ic_print_white_24dp\"", "wait 4000"));

        var (header, pages) = Printed(scope, output);
        Assert.Equal("M6C-2250-PM-OR", header.GetProperty("SubstratePart").GetString());
        Assert.Equal(2, header.GetProperty("NumberOfPages").GetInt32());
        Assert.Equal(2, pages.Count);
        Assert.All(pages, p => Assert.Equal(2250, p.GetProperty("LabelWidth").GetInt32()));
    }

    [Fact]
    public void SafetyLabelIsPrintedFromTheSafetyEditor()
    {
        using var scope = new StandInPrinterScope();
        scope.Printer.SetByName("Substrate Part Number", "M61C-2000");
        scope.Printer.SetByName("Substrate Y Number", "4137110");
        scope.Printer.SetByName("Substrate Width", "2000");
        using var phone = PrinterJobTests.PhoneFindingThePrinter();

        // two text boxes beside a symbol on the left, both lines typed, printed from the safety editor
        var output = phone.Run(PrintingOn("tap \"Safety\"", "wait 2000", "tap 13", "wait 500", "tap 2", "tap \"fab_edit\"", "wait 1500",
            "tap 7", "wait 1000", "tap \"Got it\"", "type 21 HIGH VOLTAGE", "tap 20", "wait 500",
            "tap 8", "wait 500", "type 21 KEEP OUT", "tap 20", "wait 500", "tap \"fab_print\"", "wait 4000"));

        Assert.Contains("[Sent to printer]", output);
        var (header, pages) = Printed(scope, output);
        Assert.Equal("M61C-2000", header.GetProperty("SubstratePart").GetString());
        var page = Assert.Single(pages);
        Assert.Equal(2000, page.GetProperty("LabelWidth").GetInt32());
    }
}
