using BelneNor.Tests.Full;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// The home page, the label apps and their setup, the settings, support and review, as a user does them through the
/// program as it starts (the launcher), on a fresh phone.
/// </summary>
[Collection("Android host")]
public class HomeAndSettingsJobTests
{
    [Fact]
    public void A_fresh_phone_asks_for_the_permissions_then_shows_the_policy_printer_and_presets_pages_and_the_home_page_offers_the_chosen_presets_apps()
    {
        using var phone = new Phone();
        // With this setting set to none, the first dump is the permissions page and the log shows
        // a permission request.
        phone.Settings["BELNENOR_ANDROID_PERMISSIONS"] = "none";

        var output = phone.Run("show", "tap 1", "wait 1500", "tap 6", "wait 3000", "tap 1", "tap 1", "wait 500", "tap 5", "tap 11", "wait 1500");

        Assert.StartsWith("--- BelneNor.Pages.PermissionsPage", Phone.LastScreen(Phone.Screen(output, "show")));
        Assert.Contains("I/PermissionController: request", output);
        Assert.StartsWith("--- BelneNor.Pages.PolicyAcceptPage", Phone.LastScreen(Phone.Screen(output, "wait 1500")));
        Assert.StartsWith("--- BelneNor.Pages.PrinterSetupPage", Phone.LastScreen(Phone.Screen(output, "wait 3000")));
        // The count 2 selects the second "tap 1" step; the dialog asking to go on without a
        // printer appears after it.
        Assert.Contains("\"Use without a printer?\"", Phone.Screen(output, "tap 1", 2));
        Assert.StartsWith("--- BelneNor.Pages.PresetCategoryIconsPage \"Set up presets\"", Phone.LastScreen(Phone.Screen(output, "wait 500")));
        // Only the presets picked on the presets page reach the home page, so Vial is offered and
        // Cable flag is not.
        var home = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.HomePage", home);
        Assert.Contains("\"Vial\"", home);
        Assert.DoesNotContain("\"Cable flag\"", home);
    }

    [Fact]
    public void The_breaker_box_set_up_on_a_part_found_with_the_supply_filter_opens_the_editor_with_a_label_of_that_part_and_the_breakers()
    {
        using var phone = new Phone();

        // The shared first-run steps are spread in front of this test's own steps, so the test
        // begins on the home page.
        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap 6", "wait 1500",
            // the supply: the filter, continuous supplies 38.1 mm wide
            "tap 15", "wait 800", "tap 2", "wait 300", "tap 16", "type 23 38.1", "tap 2", "wait 300",
            // M5C-1500; five breakers, the first of two poles; begin editing
            "tap 9", "wait 800", "tap 20", "tap 3", "wait 300", "tap 32", "wait 1500"]);

        // The count 2 picks the second "wait 300", which follows the filter's apply tap; parts
        // that do not fit the 38.1 mm filter are missing from it.
        var filtered = Phone.Screen(output, "wait 300", 2);
        Assert.Contains("\"M5C-1500\"", filtered);
        Assert.Contains("\"MC-1500\"", filtered);
        Assert.DoesNotContain("\"M6C-1000\"", filtered);
        Assert.DoesNotContain("\"M21-750\"", filtered);
        var editor = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.EditorPage", editor);
        // The first size is the 38.1 typed into the filter, shown with two decimals.
        Assert.Contains("\"38.10 x 92.58\"", editor);
    }

    [Fact]
    public void The_patch_panel_set_up_with_a_longer_distance_and_one_port_more_opens_the_editor_with_a_label_of_seven_ports_at_that_distance()
    {
        using var phone = new Phone();

        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap 9", "wait 1500",
            // the distance one step up (15.49 to 18.03 mm), then a seventh port; begin editing
            "tap 15", "tap 10", "tap 24", "wait 1500"]);

        // The screen after the port tap shows both changes at once: seven ports and the distance
        // raised from 15.49 to 18.03 mm.
        var setup = Phone.Screen(output, "tap 10");
        Assert.Contains("\"7\"", setup);
        Assert.Contains("\"18.03 mm\"", setup);
        var editor = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.EditorPage", editor);
        Assert.Contains("\"12.65 x 131.29\"", editor);
    }

    [Fact]
    public void Custom_supplies_imported_from_a_parts_file_are_renamed_and_deleted_and_one_is_used_in_the_sleeve_setup()
    {
        using var phone = new Phone();
        // Parts files are written to the phone's user folder before the app starts, so the import
        // picker lists them.
        var folder = Directory.CreateDirectory(phone.UserFiles).FullName;
        // The XML is cut off after an open Part element and cannot be parsed, which leads to the
        // read error checked below.
        File.WriteAllText(Path.Combine(folder, "Broken.xml"), "<PartsDatabase><Parts><Part>");
        File.WriteAllText(Path.Combine(folder, "MyParts.xml"), PartsFile(CustomPart(1, "SHELF-50x20", 19685, 7874) + CustomPart(2, "BIN-30x15", 11811, 5906)));

        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap 1", "wait 300", "tap 4", "wait 800",
            // a file of the wrong kind, then the parts file
            "tap 3", "wait 800", "tap 1", "wait 1500", "tap 4", "wait 1000", "tap 1", "wait 300",
            "tap 3", "wait 800", "tap 1", "wait 1500", "tap 5", "wait 1500",
            // BIN-30x15 renamed to the other supply's name (refused), then to BIN-40x15; SHELF-50x20 deleted
            "tap 12", "wait 500", "tap 16", "wait 500", "type 1 SHELF-50x20", "tap 1", "wait 500", "type 1 BIN-40x15", "wait 500",
            "tap 7", "wait 500", "tap 19", "wait 500",
            // home, the sleeve app's setup, the custom supply, begin editing
            "tap 1", "wait 800", "tap 12", "wait 1200", "tap 8", "wait 1000", "show", "tap \"Supply\"", "wait 1000", "show",
            "tap 8", "tap 11", "wait 1000", "show", "tap \"fab_edit.png\"", "wait 1500"]);

        // The first "wait 1000" follows the first import attempt, the broken file, so its dump
        // carries the error message.
        Assert.Contains("\"The custom supply file could not be read.\"", Phone.Screen(output, "wait 1000"));
        // A rename to a name another custom supply already has is refused with a message, and the
        // dialog stays open for a second name.
        Assert.Contains("\"The name SHELF-50x20 is already in use.\"", Phone.Screen(output, "type 1 SHELF-50x20"));
        var renamed = Phone.Screen(output, "type 1 BIN-40x15");
        Assert.Contains("\"BIN-40x15\"", renamed);
        Assert.Contains("\"SHELF-50x20\"", renamed);
        var deleted = Phone.Screen(output, "tap 19");
        // Broken.xml added nothing and MyParts.xml added two supplies; once SHELF-50x20 is
        // deleted, only BIN-40x15 is left.
        Assert.Contains("ListView 1 items", deleted);
        Assert.DoesNotContain("\"SHELF-50x20\"", deleted);
        var editor = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.EditorPage", editor);
        // This is the size the editor shows for BIN-30x15's width and height as given in
        // MyParts.xml; the rename leaves them unchanged.
        Assert.Contains("\"30.00 x 15.00\"", editor);
    }

    [Fact]
    public void A_custom_supply_renamed_again_after_a_name_in_use_is_kept_at_the_next_start_and_a_cancelled_rename_lets_the_import_end()
    {
        using var phone = new Phone();
        var folder = Directory.CreateDirectory(phone.UserFiles).FullName;
        File.WriteAllText(Path.Combine(folder, "MyParts.xml"), PartsFile(CustomPart(1, "SHELF-50x20", 19685, 7874) + CustomPart(2, "BIN-30x15", 11811, 5906)));
        File.WriteAllText(Path.Combine(folder, "More.xml"), PartsFile(CustomPart(3, "BIN-30x15", 11811, 5906) + CustomPart(4, "TRAY-60x25", 23622, 9843)));
        File.WriteAllText(Path.Combine(folder, "Other.xml"), PartsFile(CustomPart(5, "BIN-30x15", 11811, 5906)));
        // Builds the steps for one import: tap the import button, choose the file source, then tap
        // the file by its name once the list is shown.
        string[] import(string file) => ["tap \"fab_import.png\"", "wait 800", "tap 1", "wait 1500", $"tap \"{file}\"", "wait 1500"];

        phone.Run([.. Phone.FirstRunAllPresets, "tap 1", "wait 300", "tap 4", "wait 800", .. import("MyParts.xml"),
            // BIN-30x15 again beside a new supply: renamed to the other supply's name (asked again), then cancelled
            .. import("More.xml"), "tap \"RENAME\"", "wait 800", "type 1 SHELF-50x20", "wait 1000", "tap \"CANCEL\"", "wait 1500",
            // BIN-30x15 once more: renamed to the other supply's name, then to BIN-40x15
            .. import("Other.xml"), "tap \"RENAME\"", "wait 800", "type 1 SHELF-50x20", "wait 1000", "type 1 BIN-40x15", "wait 1500"]);
        // Running the same phone again starts the app anew, so the list shows only what the first
        // run saved.
        var output = phone.Run("wait 1500", "tap 1", "wait 300", "tap 4", "wait 800");

        var supplies = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.Settings.CustomPartSettingsPage", supplies);
        // Four supplies come from the three files: SHELF-50x20 and BIN-30x15 from MyParts.xml,
        // TRAY-60x25 from More.xml even though its rename was cancelled, and BIN-40x15 from
        // Other.xml.
        Assert.Contains("ListView 4 items", supplies);
        Assert.Contains("\"TRAY-60x25\"", supplies);
        Assert.Contains("\"BIN-40x15\"", supplies);
    }

    /// <summary>
    /// Wraps the given Part elements in a small database with one tape color, one printer type and
    /// one family. The parts' references point to these three entries.
    /// </summary>
    static string PartsFile(string parts) => $"""
        <?xml version="1.0" encoding="utf-8"?>
        <PartsDatabase FileSchemaVersion="1.0">
          <TapeColors><TapeColorType ID="{WhiteId}" rgb="255,255,255"><English>White</English></TapeColorType></TapeColors>
          <PrinterTypes><PrinterType ID="{M610Id}"><Name>M610</Name></PrinterType></PrinterTypes>
          <Families><PartFamily ID="{DieCutId}"><Name>Die-Cut</Name></PartFamily></Families>
          <Parts>{parts}</Parts>
        </PartsDatabase>
        """;

    /// <summary>
    /// Each ID is used both where the entry is defined in PartsFile and where CustomPart refers to
    /// it, so the references in the file match up.
    /// </summary>
    const string WhiteId = "{7c000001-5a11-4e0b-9d4a-000000000001}";
    const string M610Id = "{6a1f0d11-5a11-4e0b-9d4a-000000000008}";
    const string DieCutId = "{18b0dd57-76c8-468f-baef-edc3256aaf2e}";

    static string CustomPart(int number, string name, int width, int height) => $"""
        <Part ID="{"{5c000001-0000-4000-8000-00000000000" + number + "}"}"><Name>{name}</Name><DefaultYNumber>C{number}</DefaultYNumber>
          <Family>{DieCutId}</Family><IsContinuous>false</IsContinuous><Width>{width}</Width><Height>{height}</Height>
          <OutputOrientation>Landscape</OutputOrientation><SensorType>Gap</SensorType>
          <PrinterTypes><PrinterType>{M610Id}</PrinterType></PrinterTypes>
          <RelatedParts><RelatedPart PartName="{name}" YNumber="C{number}" Color="{WhiteId}" /></RelatedParts></Part>
        """;

    [Fact]
    public void The_language_chosen_in_the_settings_is_kept_and_checked_when_the_app_starts_again()
    {
        using var phone = new Phone();

        // The first run opens the language page and taps a language; the second run then checks
        // that the choice was kept.
        phone.Run([.. Phone.FirstRunAllPresets, "tap 1", "wait 300", "tap 13", "wait 800", "show", "tap 12", "wait 500"]);
        var output = phone.Run("wait 1500", "tap 1", "wait 300", "tap 13", "wait 800", "show");

        var languages = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.Settings.SettingsDetailPage \"Language\"", languages);
        // The pattern allows only whitespace between the check icon and the label, so the check
        // must sit on the Deutsch row and not elsewhere on the page.
        Assert.Matches("ic_check_black_24dp.png\\s+StyledLabel \"Deutsch\"", languages);
        Assert.DoesNotMatch("ic_check_black_24dp.png\\s+StyledLabel \"English\"", languages);
    }

    [Fact]
    public void Support_by_e_mail_composes_the_message_with_the_log_attached_once_the_required_fields_are_filled()
    {
        using var phone = new Phone();

        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap 1", "wait 300", "tap 22", "wait 1000", "show", "tap 1", "wait 1500",
            "type 1 Ada Lovelace", "type 2 12 Analytical Row, London", "pick 3 M611", "tap 5",
            "type 4 Labels print blank on the M611", "tap 5", "wait 1500"]);

        // The first "tap 5" comes before the error description is typed, and the send button
        // reports itself as disabled.
        Assert.Contains("it is disabled", Phone.Screen(output, "tap 5"));
        // Single throws unless exactly one e-mail log line was written, so a second compose would
        // also fail the test.
        var mail = output.Split('\n').Single(l => l.StartsWith("I/Email: "));
        Assert.StartsWith("I/Email: to tech_support@vendor.example; subject \"" + global::BelneNor.Full.MainActivity.ProductNameUnlocalized + " Log\"; body \"Name=Ada Lovelace\\r\\nAddress=12 Analytical Row, London\\r\\nPrinter model=M611\\r\\nError description=Labels print blank on the M611\\r\\n", mail);
        // The attachment path is whatever follows "; attachments " on the e-mail line, with
        // surrounding whitespace trimmed.
        var attachment = mail[(mail.IndexOf("; attachments ", StringComparison.Ordinal) + "; attachments ".Length)..].Trim();
        Assert.StartsWith(Path.Combine(phone.Folder, "external", "files", "LogFiles"), attachment);
        // Reading the attached file proves it is the app's log from this run and not just a path
        // in the logs folder.
        Assert.Contains("BelneNor.Common.SetupAppCulture: Device culture: en-US", File.ReadAllText(attachment));
    }

    [Fact]
    public void After_more_than_a_hundred_labels_printed_the_home_page_asks_for_a_review_and_five_stars_open_the_store_page()
    {
        using var phone = new Phone();
        using var web = new WebServicesStandIn.StandInWebServices().Start(0, Path.Combine(phone.Folder, "cabletest"), Path.Combine(phone.Folder, "certs"));
        phone.Settings["HTTPS_PROXY"] = $"http://127.0.0.1:{web.Port}";
        phone.Settings["SSL_CERT_FILE"] = web.CertificatePath;
        // The value pairs a printer name with an address, giving the first run a Bluetooth printer
        // to find and connect.
        phone.Settings["BELNENOR_BLE_PRINTERS"] = "M211-StandIn=00:11:22:33:44:66";

        var output = phone.Run(
            // first run: the printer in range is connected, all presets
            "wait 1500", "tap 6", "wait 4000", "show", "tap 2", "wait 3000", "show", "tap 2", "wait 5000", "show", "tap 6", "wait 1500",
            "show", "tap 1", "wait 1500", "show", "tap 1", "tap 11", "wait 2000",
            // the Blank app, 101 copies printed from the printer's panel, home
            "tap 5", "wait 2000", "show", "tap 5", "wait 2000", "show", "tap 27", "wait 500", "type 1 101", "tap 3", "wait 500",
            "tap 31", "wait 5000", "tap 1", "wait 4000", "show", "wait 2000", "show", "tap 1", "wait 1000");

        // Nine "show" steps are listed, and the ninth is the last one, taken after the copies are
        // printed and the home page is back.
        var prompt = Phone.LastScreen(Phone.Screen(output, "show", 9));
        Assert.StartsWith("--- BelneNor.Pages.PromptForReviewAndFeedbackPage", prompt);
        Assert.Contains("\"You have printed over 100 labels.\"", prompt);
        // The store page opening shows up as an activity start in the log rather than as a screen,
        // so it is checked in the full output.
        Assert.Contains("I/ActivityManager: START android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.example.labelsapp", output);
    }

    [Fact]
    public void Feedback_written_in_the_review_prompts_needs_work_popup_reaches_the_feedback_service()
    {
        using var phone = new Phone();
        var feedback = Path.Combine(phone.Folder, "feedback");
        using var web = new WebServicesStandIn.StandInWebServices().Start(0, Path.Combine(phone.Folder, "cabletest"), Path.Combine(phone.Folder, "certs"), feedback);
        phone.Settings["HTTPS_PROXY"] = $"http://127.0.0.1:{web.Port}";
        phone.Settings["SSL_CERT_FILE"] = web.CertificatePath;

        // the menu's Rate this app, Needs Work: a message and an e-mail, sent
        phone.Run([.. Phone.FirstRun, "tap 1", "tap \"Rate this app\"", "tap \"Needs Work\"", "type 1 Pipe markers need metric sizes",
            "type 2 me@example.com", "tap 4", "wait 2000"]);

        // Assert.Single requires exactly one feedback file; its JSON is parsed to compare the
        // typed message and e-mail address.
        var sent = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(feedback))));
        Assert.Equal("Pipe markers need metric sizes", (string)sent["Message"]);
        Assert.Equal("me@example.com", (string)sent["Email"]);
    }
}
