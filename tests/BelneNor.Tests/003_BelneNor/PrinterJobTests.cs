using System.Text.Json;
using BelneNor.Tests.Full;
using BelneNor.Tests.MonitoringEngine;
using BelneNor.Tests.Udf;
using PrinterStandIn;
using Xunit;

namespace BelneNor.Tests.Printers;

/// <summary>
/// The printer jobs as a user does them, through the program as it starts (the launcher), against the stand-in
/// printer running in this process on 127.0.0.1, which the phone finds through the network service discovery setting.
/// </summary>
[Collection("Android host")]
public class PrinterJobTests
{
    /// <summary>A fresh phone's first start: accept the policy; the first-time printer setup then asks for the
    /// model (M611), the protocol (Wi-Fi) and lists the printers found; choosing the stand-in connects it.</summary>
    internal static readonly string[] SetUpWifiPrinter =
    {
        "wait 3000", "tap \"Accept\"", "wait 3000", "tap \"M611\"", "wait 1000", "tap \"WI-FI\"", "wait 3000",
        "tap \"M611-StandIn\"", "wait 3000",
    };

    /// <summary>The end of the first-time setup: the printer added, the presets left as they are.</summary>
    internal static readonly string[] Done = { "tap \"Done\"", "wait 3000", "tap \"Start labeling\"", "wait 3000" };

    /// <summary>The Blank app, and a text typed on its label (the first add opens the drawer of new objects).</summary>
    static readonly string[] BlankLabelWithText = { "tap \"Blank\"", "wait 3000", "tap \"ic_add_white_24dp\"", "wait 1000", "tap \"Text\"",
        "wait 1000", "type \"Text\" A-101", "wait 500" };

    /// <summary>The Blank app, the text CABLE typed on its label, and the label saved as Cable.</summary>
    internal static readonly string[] BlankLabelWithCableSaved = { "tap \"Blank\"", "wait 3000", "tap \"ic_add_white_24dp\"",
        "wait 1000", "tap \"Text\"", "wait 1000", "type \"Text\" CABLE", "tap \"BoxView\"", "wait 1000", "tap \"ic_more_vert_white\"",
        "tap \"Save file\"", "wait \"SaveLabelPopup\"", "type \"New label 1.BWS\" Cable", "tap \"OK\"", "wait \"Changes saved\"" };

    internal static Phone PhoneFindingThePrinter()
    {
        var phone = new Phone();
        phone.Settings["BELNENOR_NSD_SERVICES"] = "M611-StandIn=127.0.0.1:9102";
        return phone;
    }

    internal static void LoadSupply(StandInPrinter printer)
    {
        printer.SetByName("Substrate Part Number", "M6-97");
        printer.SetByName("Substrate Y Number", "160097");
        printer.SetByName("Substrate Width", "1500");
        printer.SetByName("Substrate Height", "750");
    }

    [Fact]
    public void A_printer_found_on_the_wifi_network_is_listed_with_its_model_connected_and_remembered_at_the_next_start()
    {
        using var scope = new StandInPrinterScope();
        LoadSupply(scope.Printer);
        using var phone = PhoneFindingThePrinter();

        var setup = phone.Run([.. SetUpWifiPrinter, "show", .. Done]);
        var nextStart = phone.Run("wait 3000", "tap \"toolbar menu\"", "tap \"Printers\"", "wait 2000", "tap \"M611-StandIn\"", "wait 3000", "show");

        var connected = Phone.Screen(setup, "show");
        Assert.Contains("PrinterSetupPrinterConnectedPage", connected);
        Assert.Contains("\"M611-StandIn\"", connected);
        Assert.Contains("\"Printer Model M611\"", connected);
        Assert.Contains(scope.Printer.Requests, r => r.Contains("PropertySubscribeRequests"));
        var status = Phone.LastScreen(nextStart);
        Assert.StartsWith("--- BelneNor.Pages.PrinterStatusPage \"M611-StandIn\"", status);
        Assert.Contains("\"Connected\"", status);
        Assert.Contains("\"M6-97\"", status);
    }

    [Fact]
    public void A_printer_that_does_not_answer_at_the_address_typed_shows_the_apps_connection_message()
    {
        using var scope = new StandInPrinterScope();
        scope.Printer.Dispose();
        using var phone = new Phone();

        var output = phone.Run("wait 3000", "tap \"Accept\"", "wait 3000", "tap \"M611\"", "wait 1000", "tap \"WI-FI\"", "wait 1000",
            "tap \"Enter IP address manually\"", "wait 500", "type \"EntryEx\" 127.0.0.1", "wait 3000");

        var screen = Phone.LastScreen(output);
        Assert.Contains("\"Error\"", screen);
        Assert.Contains("\"No printer was found at that IP address.\"", screen);
    }

    [Fact]
    public void A_bmp_printer_typed_by_its_address_is_reached_at_its_status_port_and_an_address_where_none_answers_is_refused()
    {
        using var scope = new StandInPrinterScope("BMP51(53)", 9101);
        scope.Printer.SetByName("Substrate Part Number", "M-51-427");
        using var phone = new Phone();

        var output = phone.Run("wait 3000", "tap \"Accept\"", "wait 3000", "tap \"BMP51(53)\"", "wait 1000", "tap \"WI-FI\"", "wait 1000",
            "tap \"Next\"", "wait 1000", "tap \"Next\"", "wait 1000", "tap \"Next\"", "wait 2000",
            "tap \"Enter IP address manually\"", "wait 500", "type \"EntryEx\" 127.0.0.2", "wait 3000", "show", "tap \"OK\"", "wait 500",
            "tap \"Enter IP address manually\"", "wait 500", "type \"EntryEx\" 127.0.0.1", "wait 3000", "tap \"Done\"", "wait 3000",
            "tap \"toolbar menu\"", "tap \"Printers\"", "wait 2000", "tap \"127.0.0.1\"", "wait 3000");

        Assert.Contains("\"No printer was found at that IP address.\"", Phone.Screen(output, "show"));
        var status = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.PrinterStatusPage \"127.0.0.1\"", status);
        Assert.Contains("\"Connected\"", status);
        Assert.Contains("\"M-51-427\"", status);
    }

    [Fact]
    public void Two_labels_printed_from_the_editor_with_two_copies_cut_after_each_label_reach_the_printer_as_four_pages_and_the_queue_shows_the_job_done()
    {
        using var scope = new StandInPrinterScope();
        LoadSupply(scope.Printer);
        using var phone = PhoneFindingThePrinter();

        var output = phone.Run([.. SetUpWifiPrinter, .. Done, .. BlankLabelWithText,
            // the drawer closed; the thumbnails, a second label, a text typed on it
            "tap \"BoxView\"", "wait 1000", "tap \"ic_more_vert\"", "wait 1000", "tap \"Show thumbnails\"", "wait 1000", "tap \"ic_add_box\"",
            "wait 1000", "tap \"fab_add\"", "wait 1000", "tap \"Text\"", "wait 1000", "type \"Text\" B-202", "wait 500",
            // the printer's panel: two copies, cut at the end of each label, print
            "tap \"PrinterStatusIcon\"", "wait 2000", "tap \"+\"", "tap \"Cutting options\"", "wait 1000",
            "tap \"End of each label\"", "back", "wait 1000", "tap \"Print\"", "wait 4000",
            // the printer's about page and its print queue
            "tap \"PrinterStatusIcon\"", "wait 1000", "tap \"About\"", "wait 1000", "tap \"Print queue\"", "wait 2000"]);

        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(5)), output);
        var blocks = Assert.Single(scope.Printer.Jobs).JsonBlocks();
        Assert.Equal(5, blocks.Count);
        using (var header = JsonDocument.Parse(blocks[0]))
        {
            Assert.Equal(4, header.RootElement.GetProperty("NumberOfPages").GetInt32());
            Assert.Equal("M6-97", header.RootElement.GetProperty("SubstratePart").GetString());
            Assert.Equal("Cut;0", header.RootElement.GetProperty("UserPostPrintOperation").GetString());
        }
        var layers = new List<string>();
        foreach (var block in blocks.Skip(1))
        {
            using var page = JsonDocument.Parse(block);
            Assert.Equal(1500, page.RootElement.GetProperty("LabelWidth").GetInt32());
            Assert.Equal(750, page.RootElement.GetProperty("LabelHeight").GetInt32());
            layers.Add(page.RootElement.GetProperty("Pages").GetProperty("Layers").GetRawText());
        }
        // label 1 twice, then label 2 twice
        Assert.Equal(layers[0], layers[1]);
        Assert.Equal(layers[2], layers[3]);
        Assert.NotEqual(layers[0], layers[2]);
        var queue = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.PrintQueuePage", queue);
        Assert.Contains("ListView 1 items", queue);
        Assert.Contains("\"4 pages\"", queue);
        Assert.Contains("\"Complete\"", queue);
    }

    [Fact]
    public void A_label_handed_in_with_its_print_position_moved_prints_moved_on_a_phone_set_to_german()
    {
        using var scope = new StandInPrinterScope();
        LoadSupply(scope.Printer);
        using var phone = PhoneFindingThePrinter();
        // a label with a text saved as Cable; written again as Plain.bws, and as Moved.bws with its print position moved
        // 0.05 in to the right, as the app writes it
        phone.Run([.. SetUpWifiPrinter, .. Done, .. BlankLabelWithText, "tap \"BoxView\"", "wait 1000", "tap \"ic_more_vert_white\"",
            "tap \"Save file\"", "wait \"SaveLabelPopup\"", "type \"New label 1.BWS\" Cable", "tap \"OK\"", "wait \"Changes saved\""]);
        UdfTestServices.Register();
        Dictionary<string, string> headers;
        CymeNia.UDF.Design design;
        using (var stream = File.OpenRead(Path.Combine(phone.UserFiles, "Cable.BWS")))
            design = new CymeNia.UDF.UdfSerializer().Deserialize(stream, out headers);
        using (var stream = File.Create(Path.Combine(phone.Folder, "Plain.bws")))
            new CymeNia.UDF.UdfSerializer().Serialize(stream, design, headers);
        headers["PrintOptions"] = headers["PrintOptions"].Replace("Horizontal=\"0\"", "Horizontal=\"0.05\"");
        using (var stream = File.Create(Path.Combine(phone.Folder, "Moved.bws")))
            new CymeNia.UDF.UdfSerializer().Serialize(stream, design, headers);

        // the phone set to German; both handed in and printed from the editor
        phone.Settings["BELNENOR_ANDROID_LOCALE"] = "de-DE";
        var output = phone.Run("wait 3000", "intent view Plain.bws", "wait \"Plain.bws\"", "tap \"fab_print\"", "wait 4000",
            "intent view Moved.bws", "wait \"Moved.bws\"", "tap \"fab_print\"", "wait 4000");

        Assert.True(scope.Printer.WaitForJobs(2, TimeSpan.FromSeconds(5)), output);
        var (plain, moved) = (PromptAtPrintJobTests.Page(scope.Printer.Jobs[0]), PromptAtPrintJobTests.Page(scope.Printer.Jobs[1]));
        var dark = PromptAtPrintJobTests.Dark(plain.Bitmap, lower: false) + PromptAtPrintJobTests.Dark(plain.Bitmap, lower: true);
        Assert.True(dark > 100, output);
        // the text 15 dots to the right, whole on the label (read as 5 in, it fell off it)
        Assert.NotEqual(plain.Sent, moved.Sent);
        Assert.Equal(dark, PromptAtPrintJobTests.Dark(moved.Bitmap, lower: false) + PromptAtPrintJobTests.Dark(moved.Bitmap, lower: true));
    }

    [Fact]
    public void A_printer_keeping_analytics_has_its_analytics_folder_read_connects_prints_and_its_about_page_shows_the_job_done()
    {
        using var scope = new StandInPrinterScope();
        LoadSupply(scope.Printer);
        scope.Printer.SetByName("Firmware Version", "2.4.17");
        using var phone = PhoneFindingThePrinter();

        var output = phone.Run([.. SetUpWifiPrinter, .. Done, .. BlankLabelWithText, "tap \"BoxView\"", "wait 1000",
            "tap \"PrinterStatusIcon\"", "wait 2000", "tap \"Print\"", "wait 3000",
            "tap \"PrinterStatusIcon\"", "wait 1000", "tap \"About\"", "wait 2000"]);

        Assert.Contains(scope.Printer.Requests, r => r.Contains("DirectoryBrowseRequest"));
        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(5)), output);
        var about = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.PrinterStatusAboutPage", about);
        Assert.Matches("\"Print queue\"\\s+Label \"0\"", about);
        Assert.Contains("\"2.4.17\"", about);
    }

    [Fact]
    public void The_print_preview_opened_from_the_printers_panel_is_left_by_the_back_button_for_the_editor()
    {
        using var scope = new StandInPrinterScope();
        LoadSupply(scope.Printer);
        using var phone = PhoneFindingThePrinter();

        var output = phone.Run([.. SetUpWifiPrinter, .. Done, .. BlankLabelWithText,
            "tap \"PrinterStatusIcon\"", "wait 2000", "tap \"Print preview\"", "wait 2000", "show", "back", "wait 1000"]);

        Assert.Contains("--- BelneNor.Pages.PrintOptionsPage", Phone.Screen(output, "show"));
        Assert.StartsWith("--- BelneNor.Pages.EditorPage", Phone.LastScreen(output));
    }

    [Fact]
    public void The_printer_status_shows_the_supplies_and_battery_the_printer_reports_and_changes_when_its_cover_is_opened_and_its_supply_taken_out()
    {
        using var scope = new StandInPrinterScope();
        LoadSupply(scope.Printer);
        // Once the label is printed the user opens the cover and takes the supply out.
        scope.Printer.JobReceived += (s, job) =>
        {
            scope.Printer.SetByName("Supply Loaded", "False");
            scope.Printer.SetByName("Cover Open", "True");
        };
        using var phone = PhoneFindingThePrinter();

        var output = phone.Run([.. SetUpWifiPrinter, .. Done, .. BlankLabelWithText,
            "tap \"PrinterStatusIcon\"", "wait 2000", "show", "tap \"Print\"", "wait 3000", "tap \"PrinterStatusIcon\"", "wait 2000"]);

        var before = Phone.Screen(output, "show");
        Assert.Contains("\"Initialized\"", before);
        Assert.Contains("\"M6-97\"", before);
        Assert.Contains("\"38.10 x 19.05\"", before);
        Assert.Contains("\"75%\"", before);
        Assert.Contains("\"R-100-BK\"", before);
        Assert.Contains("\"80%\"", before);
        var after = Phone.LastScreen(output);
        Assert.Contains("\"Cover Open\"", after);
        Assert.Contains("\"The printer's cover is open.\"", after);
        Assert.DoesNotContain("\"M6-97\"", after);
    }

    [Fact]
    public void The_auto_shut_off_chosen_in_the_printer_settings_is_set_on_the_bluetooth_le_printer()
    {
        using var phone = new Phone();
        phone.Settings["BELNENOR_BLE_PRINTERS"] = "M211-StandIn=00:11:22:33:44:66";

        var output = phone.Run(
            // first-time setup: M211, the printer found over Bluetooth LE, done, the cartridge reminder, the presets
            "wait 3000", "tap \"Accept\"", "wait 3000", "tap \"M211\"", "wait 2000", "tap \"M211-StandIn\"", "wait 5000",
            "tap \"Done\"", "wait 1000", "tap \"Got it\"", "wait 2000", "tap \"Start labeling\"", "wait 3000",
            // the printer's status page: auto shut-off after 10 minutes, the second choice (the printer had 30)
            "tap \"toolbar menu\"", "tap \"Printers\"", "wait 2000", "tap \"M211-StandIn\"", "wait 3000", "show",
            "tap \"Auto shut-off\"", "wait 1000", "tap 2", "wait 2000",
            // the printer's settings, read again from the printer, and their auto shut-off
            "back", "wait 1000", "tap \"M211-StandIn\"", "wait 3000", "tap \"Printer settings\"", "wait 2000",
            "tap \"10 minutes\"", "wait 1000");

        Assert.Contains("\"Auto shut-off\"", Phone.Screen(output, "show"));
        var choices = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.AutoShutoffTimePage", choices);
        // the second choice (10 minutes) carries the check
        Assert.Matches(@"\[2\] Grid\s+\[3\] ImageButton ic_check_black_24dp\.png", choices);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(choices, "ic_check_black_24dp"));
    }
}
