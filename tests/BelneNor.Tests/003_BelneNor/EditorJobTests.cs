using System.Drawing;
using BelneNor.Pages;
using BelneNor.Tests.Full;
using BelneNor.Tests.MonitoringEngine;
using BelneNor.Tests.Printers;
using Microsoft.Maui.ApplicationModel;
using Maui = Microsoft.Maui.Controls;
using BelneNor.Tests.Udf;
using CymeNia.UDF;
using SkiaSharp;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// The label editor's jobs as a user does them through the program as it starts (the launcher), on a fresh
/// phone whose user has seen the input types hints (they come up on a timer and would take the taps meant for the
/// drawer); the labels the editor draws are written to PNG files and looked at.
/// </summary>
[Collection("Android host")]
public class EditorJobTests
{
    /// <summary>A fresh phone's first start up to the home page (policy, no printer, all presets), then the Blank app;
    /// its first-time hint opens the add menu.</summary>
    internal static readonly string[] BlankEditorWithAddMenu =
    [
        .. Phone.FirstRunAllPresets, "tap 5", "wait 2000", "tap 18", "wait 500",
    ];

    internal static Phone PhoneThatHasSeenTheInputTypesHints()
    {
        var phone = new Phone();
        var preferences = Path.Combine(phone.Settings["BELNENOR_ANDROID_DATA"], "shared_prefs");
        Directory.CreateDirectory(preferences);
        File.WriteAllText(Path.Combine(preferences, "com.belnenor.app.preferences.json"),
            "{\"_showFirstTimeInputTypesKeyBlankApp\":\"False\",\"_showFirstTimeInputTypesKeyCapsLock\":\"False\"}");
        return phone;
    }

    /// <summary>The dark pixels of a PNG inside a rectangle.</summary>
    internal static int Dark(string png, SKRectI area)
    {
        using var bitmap = SKBitmap.Decode(png);
        var count = 0;
        for (var y = area.Top; y < Math.Min(area.Bottom, bitmap.Height); y++)
            for (var x = area.Left; x < Math.Min(area.Right, bitmap.Width); x++)
                if (bitmap.GetPixel(x, y) is { Alpha: > 128 } c && c.Red + c.Green + c.Blue < 200)
                    count++;
        return count;
    }

    [Fact]
    public void A_photo_picked_from_Photos_is_placed_on_the_label_in_black_and_white()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var photo = Path.Combine(phone.Folder, "photo.png");
        var label = Path.Combine(phone.Folder, "label.png");
        using (var bitmap = new SKBitmap(300, 200))
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            canvas.DrawRect(0, 100, 300, 100, new SKPaint { Color = new SKColor(40, 40, 160) }); // a dark blue lower half
            File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
        phone.Settings["BELNENOR_ANDROID_PICK"] = photo;

        // the add menu's Image, its location page's Photos
        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 28", "wait", "tap 6", "wait 3000", $"png 15 {label}"]);

        Assert.Contains("I/Picker: picked " + photo, output);
        Assert.Contains("ImageShape drawn 173x115", Phone.Screen(output, $"png 15 {label}"));
        Assert.Equal(0, Dark(label, new SKRectI(30, 30, 430, 140)));
        Assert.True(Dark(label, new SKRectI(30, 170, 430, 290)) > 40000, "the photo's dark half");
    }

    [Fact]
    public void A_text_set_bold_large_and_right_and_a_rectangle_unfilled_resized_and_moved_draw_on_the_label_and_the_text_selected_by_touch_is_deleted_and_undone()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var designed = Path.Combine(phone.Folder, "designed.png");

        var output = phone.Run([.. BlankEditorWithAddMenu,
            // a text typed, autofit off, bold, 24 pt, aligned right and bottom, rotated and nudged; the drawer closed
            "tap 18", "wait", "type 29 A1", "wait", "toggle 48", "wait", "tap 34", "wait", "pick 44 14", "wait",
            "tap 32", "wait", "tap 36", "tap 39", "wait", "tap 33", "wait", "tap 39", "tap 43", "wait", "tap 27", "wait",
            // a rectangle, unfilled, line width 2, its corner handle dragged in, the rectangle dragged down
            "tap 26", "wait", "tap 35", "wait", "tap 20", "wait", "tap 45", "wait", "pick 42 4", "wait",
            "drag 24 -140 -60", "wait", "drag 17 0 50", "wait", $"png 15 {designed}",
            // the text touched (selected), deleted, and the deletion undone
            "tap 16", "wait", "tap 7", "wait", "tap 3", "wait"]);

        Assert.Contains("RectangleShape drawn 95x46", Phone.Screen(output, "drag 24 -140 -60"));
        Assert.Contains("SelectedObjectVisual drawn 236x117", Phone.Screen(output, "tap 16"));
        Assert.DoesNotContain("RichTextShape", Phone.Screen(output, "tap 7"));
        Assert.Contains("RichTextShape drawn 236x117", Phone.Screen(output, "tap 3"));
        Assert.Equal(0, Dark(designed, new SKRectI(0, 0, 100, 120)));
        Assert.True(Dark(designed, new SKRectI(500, 150, 630, 300)) > 1000, "the bold text ends on the right, at the bottom");
        Assert.True(Dark(designed, new SKRectI(0, 145, 20, 250)) > 100, "the rectangle's left edge");
        Assert.Equal(0, Dark(designed, new SKRectI(40, 160, 220, 240)));
    }

    [Fact]
    public void A_font_file_handed_to_the_app_is_listed_on_the_font_page_and_chosen_for_a_text_while_a_file_of_another_kind_shows_the_apps_message()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSerif-Bold.ttf", Path.Combine(phone.Folder, "LabelSerif.ttf"));
        File.WriteAllText(Path.Combine(phone.Folder, "notes.xyz"), "not a font");

        var output = phone.Run([.. BlankEditorWithAddMenu[..9],
            "intent view notes.xyz", "wait 1500", "tap 1", "intent view LabelSerif.ttf", "wait 1500", "tap 1", "wait",
            .. BlankEditorWithAddMenu[9..], "tap 18", "wait", "type 29 Fonts 1", "wait", "tap 40", "wait", "show", "tap \"DejaVu Serif\"", "wait"]);

        Assert.Contains("\"Unable to open file\"", Phone.Screen(output, "wait 1500", 3));
        Assert.Contains("\"File imported\"", Phone.Screen(output, "wait 1500", 4));
        Assert.True(File.Exists(Path.Combine(phone.UserFiles, "fonts", "LabelSerif.ttf")));
        Assert.Contains("StyledLabel \"DejaVu Serif\"", Phone.Screen(output, "show"));
        Assert.Contains("Label \"DejaVu Serif\"", Phone.LastScreen(output));
    }

    [Fact]
    public void A_text_longer_than_the_label_typed_with_autofit_on_is_drawn_whole_inside_its_box_in_the_shipped_default_font()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var label = Path.Combine(phone.Folder, "label.png");

        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 18", "wait", "type 29 0042-1187-3309-5561", "wait", $"png 14 {label}"]);

        // each of the 19 glyphs a run of dark columns: none left out, none cut at the box's edge
        using var bitmap = SKBitmap.Decode(label);
        var inked = Enumerable.Range(-1, bitmap.Width + 1).Select(x => x >= 0 && Enumerable.Range(0, bitmap.Height)
            .Any(y => bitmap.GetPixel(x, y) is { Alpha: > 128 } c && c.Red + c.Green + c.Blue < 200)).ToList();
        Assert.Equal(19, inked.Zip(inked.Skip(1)).Count(p => !p.First && p.Second));
        Assert.DoesNotContain(true, inked[^8..]);
        Assert.DoesNotContain("FileNotFoundException", output);
    }

    [Fact]
    public void The_ribbon_colour_the_app_saved_for_the_phone_without_a_printer_is_the_colour_a_new_labels_text_is_drawn_in()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var label = Path.Combine(phone.Folder, "label.png");
        // the last ribbon colour as the app saves it: a red ribbon used on an earlier start, no printer set up
        var preferences = Path.Combine(phone.Settings["BELNENOR_ANDROID_DATA"], "shared_prefs", "com.belnenor.app.preferences.json");
        File.WriteAllText(preferences, File.ReadAllText(preferences)[..^1]
            + ",\"_appDefaultSettingsLastUsedRibbonPerPrinterDictionaryKey\":\"{\\\"NoPrinters\\\":\\\"#FF0000\\\"}\"}");

        phone.Run([.. BlankEditorWithAddMenu, "tap 18", "wait", "type 29 A1", "wait", $"png 14 {label}"]);

        using var bitmap = SKBitmap.Decode(label);
        var red = 0;
        for (var y = 0; y < bitmap.Height; y++)
            for (var x = 0; x < bitmap.Width; x++)
                if (bitmap.GetPixel(x, y) is { Alpha: > 128 } c && c.Red > 200 && c.Green < 60 && c.Blue < 60)
                    red++;
        Assert.True(red > 5000, $"the text drawn in the saved ribbon's red ({red} red pixels)");
    }

    [Fact]
    public void A_cable_wrap_on_a_continuous_supply_rotated_opens_the_editor_with_its_rows()
    {
        using var phone = new Phone();

        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap \"Cable wrap\"", "wait 3000", "tap \"Supply\"", "wait 3000",
            "tap \"MM-750\"", "wait 3000", "toggle \"Switch off\"", "wait 1000", "tap \"fab_edit.png\"", "wait 5000"]);

        var editor = Phone.LastScreen(output);
        Assert.StartsWith("--- BelneNor.Pages.EditorPage", editor);
        Assert.Contains("StackedTextShape", editor);
        Assert.DoesNotContain("ArgumentOutOfRangeException", output);
    }

    [Fact]
    public void A_rectangle_that_fits_the_label_turned_in_label_setup_is_left_as_it_is_so_the_first_undo_takes_back_its_resize()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();

        // the add menu's Shape, a rectangle, its corner handle dragged in; label setup: portrait, then landscape; done; undo
        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 33", "wait", "tap 19", "wait", "drag 24 -140 -60", "wait",
            "tap 9", "wait 2000", "tap 15", "wait", "tap 16", "wait", "tap 26", "wait 3000", "tap 3", "wait"]);

        Assert.Contains("Label drawn 120x240", Phone.Screen(output, "tap 26"));
        Assert.Contains("RectangleShape drawn 95x46", Phone.Screen(output, "tap 26"));
        Assert.Contains("RectangleShape drawn 235x115", Phone.LastScreen(output));
    }

    [Fact]
    public void The_first_label_of_a_cable_flag_with_duplicate_ends_is_fixed_from_the_error_panel_while_the_second_label_is_shown()
    {
        using var phone = new Phone();

        // a cable flag with duplicate ends (each text with its linked copy); a second label added from the thumbnails is
        // shown; the error panel's Fix takes the first label
        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap \"Cable flag\"", "wait 3000", "tap \"ic_flag_duplicate_ends.png\"",
            "wait", "tap \"fab_edit.png\"", "wait 3000", "tap \"ic_more_vert\"", "wait 1000", "tap \"Show thumbnails\"", "wait 1000",
            "tap \"ic_add_box\"", "wait \"Fix all\"", "tap \"Fix\"", "wait 1000"]);

        Assert.Contains("\"1 and 2 are outside of the printable area.\"", output);
        Assert.DoesNotContain("NullReferenceException", output);
        Assert.Contains("\"2 is outside of the printable area.\"", Phone.LastScreen(output));
    }

    /// <summary>The design of a cable flag with duplicate ends (M6-1-FP, its two printable zones the 1 x 0.25 in ends at
    /// the top and bottom of the 3.5 in label) as the app saved it, read back.</summary>
    internal static Design CableFlagWithDuplicateEndsSaved(Phone phone, out Dictionary<string, string> headers, params string[] firstRun)
    {
        phone.Run([.. firstRun.Length > 0 ? firstRun : Phone.FirstRunAllPresets, "tap \"Cable flag\"", "wait 3000", "tap \"ic_flag_duplicate_ends.png\"", "wait",
            "tap \"fab_edit.png\"", "wait 3000", "tap \"ic_more_vert_white\"", "tap \"Save file\"", "wait \"SaveLabelPopup\"",
            "type \"New label 1.BWS\" Flag", "tap \"OK\"", "wait \"Changes saved\""]);
        UdfTestServices.Register();
        using var stream = File.OpenRead(Path.Combine(phone.UserFiles, "Flag.BWS"));
        return new UdfSerializer().Deserialize(stream, out headers);
    }

    /// <summary>The flag's texts replaced by a row zone on its top end, its one row too wide, and a rectangle sticking out
    /// to the right of the bottom end.</summary>
    internal static void InTextRowsWithARectangleByTheBottomEnd(Design design)
    {
        Region side = design.FirstSide;
        foreach (var text in side.LabelEntities.OfType<RichTextEntity>().ToList())
            side.RemoveLabelEntity(text, [0]);
        var top = new Guid("2a62d4f5-c7fc-400e-ad6f-236019471547");
        var zone = (ZoneContainerEntity)EntityFactory.GetLabelObject(UDFGuids.ZoneContainer);
        (zone.ZoneId, zone.ZoneBounds) = (top, new RectangleF(0, 0, 1, 0.25f));
        side.AddLabelEntity(zone, 0);
        var row = MakeCoreEntities.CreateRichText(side, new PointF(0, 0), "WWWWWWWWWWWWWWWWWWWW");
        (row.AutoFit, row.Width, row.Height) = (false, 1.5, 0.25);
        side.AddLabelEntity(row, 0, top);
        side.AddLabelEntity(side.CreateRectangle(new RectangleF(0.5f, 3.3f, 0.8f, 0.15f)), 0);
    }

    [Fact]
    public void Undoing_the_error_panels_fix_of_a_cable_flag_end_gives_its_shorter_duplicate_end_back_its_own_size()
    {
        using var phone = new Phone();
        // the flag with its second end (the one on the label) half as tall as the first (which lies off the label)
        var design = CableFlagWithDuplicateEndsSaved(phone, out var headers);
        design.FirstSide.LabelEntities.OfType<RichTextEntity>().Single(t => t.GetIntProperty("MirroredEntityFlagSide") == 2).Height /= 2;
        using (var stream = File.Create(Path.Combine(phone.Folder, "Short.bws")))
            new UdfSerializer().Serialize(stream, design, headers);

        // a rectangle added shows the error panel for the first end; its Fix, then undo
        var output = phone.Run("wait 3000", "intent view Short.bws", "wait \"Short.bws\"", "wait 2000", "tap \"fab_add.png\"", "wait 1000",
            "tap \"Shape\"", "wait 1000", "tap \"ic_rectangle.png\"", "wait \"Fix\"", "tap \"Fix\"", "wait 1000",
            "tap \"baseline_undo_white_24.png\"", "wait 1000");

        Assert.Contains("RichTextShape drawn 40x80", Phone.Screen(output, "wait 2000"));
        Assert.Contains("\"1 is outside of the printable area.\"", Phone.LastScreen(output));
        Assert.Contains("RichTextShape drawn 40x80", Phone.LastScreen(output));
    }

    [Fact]
    public void A_rectangle_by_the_bottom_end_of_a_flag_in_text_rows_is_fixed_into_that_end_when_a_row_of_the_top_end_is_fixed_with_it()
    {
        using var phone = new Phone();
        var design = CableFlagWithDuplicateEndsSaved(phone, out var headers);
        InTextRowsWithARectangleByTheBottomEnd(design);
        using (var stream = File.Create(Path.Combine(phone.Folder, "Rows.bws")))
            new UdfSerializer().Serialize(stream, design, headers);

        // the row chosen and made bold shows the error panel; its Fix, then the file saved
        phone.Run("wait 3000", "intent view Rows.bws", "wait \"Rows.bws\"", "wait 2000", "tap \"StackedTextShape\"", "wait 1000",
            "tap \"ic_format_bold_black_24dp.png\"", "wait \"Fix\"", "tap \"Fix\"", "wait 1000", "tap \"ic_more_vert_white\"",
            "tap \"Save file\"", "wait \"Changes saved\"");

        using var saved = File.OpenRead(Path.Combine(phone.UserFiles, "Rows.bws"));
        var rectangle = new UdfSerializer().Deserialize(saved, out _).FirstSide.LabelEntities.OfType<RectangleEntity>().Single();
        Assert.True(rectangle.Position.Y > 3.2f, $"the rectangle at {rectangle.Position}");
    }

    [Fact]
    public void A_bar_sticking_out_past_the_labels_right_edge_is_moved_in_by_the_print_error_panels_fix_and_printed_at_its_own_size()
    {
        using var scope = new StandInPrinterScope();
        PrinterJobTests.LoadSupply(scope.Printer);
        using var phone = PrinterJobTests.PhoneFindingThePrinter();
        // the printer set up (M6-97, 1.5 x 0.75 in); a blank label with the text CABLE saved as Cable
        phone.Run([.. PrinterJobTests.SetUpWifiPrinter, .. PrinterJobTests.Done, .. PrinterJobTests.BlankLabelWithCableSaved]);
        // a bar sticking out past the label's right edge at its top
        UdfTestServices.Register();
        Design design;
        Dictionary<string, string> headers;
        using (var stream = File.OpenRead(Path.Combine(phone.UserFiles, "Cable.BWS")))
            design = new UdfSerializer().Deserialize(stream, out headers);
        design.FirstSide.AddLabelEntity(design.FirstSide.CreateRectangle(new RectangleF(1.3f, 0, 0.4f, 0.05f)), 0);
        using (var stream = File.Create(Path.Combine(phone.Folder, "Bar.bws")))
            new UdfSerializer().Serialize(stream, design, headers);

        // handed in and printed: the error panel's Fix
        var output = phone.Run("wait 3000", "intent view Bar.bws", "wait \"Bar.bws\"", "tap \"fab_print\"", "wait \"Fix\"", "tap \"Fix\"", "wait 4000");

        Assert.True(scope.Printer.WaitForJobs(1, TimeSpan.FromSeconds(5)), output);
        // the page's top rows (above CABLE): the bar's dots at the right end only
        var page = PromptAtPrintJobTests.Page(scope.Printer.Jobs[0]).Bitmap;
        int top(int left, int right) => Enumerable.Range(0, 20).Sum(y => Enumerable.Range(left, right - left).Count(x => page.GetPixel(x, y).Red < 128));
        Assert.Equal(0, top(0, page.Width / 2));
        Assert.True(top(page.Width * 3 / 4, page.Width) > 1000, $"the bar at the right end ({top(page.Width * 3 / 4, page.Width)} dark dots)");
    }

    [Fact]
    public void An_empty_port_of_a_patch_panel_touched_on_the_label_is_framed()
    {
        using var phone = new Phone();

        // the patch panel app with 5 ports, vertical; the label touched in its middle, the third port
        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap 18", "tap 9", "wait 2500", "tap 8", "tap 21", "wait 500",
            "tap 24", "wait 2500", "tap 14", "wait 1500"]);

        Assert.Contains("SelectedObjectVisual drawn 75x93", Phone.LastScreen(output));
    }

    [Fact]
    public void A_die_cut_breaker_box_of_3_labels_set_up_for_5_breakers_in_the_editor_and_undone_has_3_labels_again()
    {
        using var phone = new Phone();

        // the breaker box app on the die-cut M6-19, 3 breakers; in the editor the thumbnails shown, label setup: 5 breakers; undo
        var output = phone.Run([.. Phone.FirstRunAllPresets, "tap 18", "tap 6", "wait 2500", "tap 15", "wait 3000", "tap \"M6-19\"",
            "wait 3000", "tap 8", "tap 8", "tap 8", "wait", "tap 16", "wait 3000", "tap 6", "wait", "tap \"Show thumbnails\"", "wait",
            "tap 8", "wait 2000", "tap 10", "tap 10", "wait", "tap 16", "wait 3000", "show", "tap 3", "wait 2000"]);

        Assert.Equal(5, Phone.Screen(output, "show").Split("PreviewLabelView").Length - 1);
        Assert.Equal(3, Phone.LastScreen(output).Split("PreviewLabelView").Length - 1);
    }

    [Fact]
    public void The_top_text_of_a_patch_panel_port_holding_two_deleted_and_undone_is_on_top_again()
    {
        using var phone = new Phone();
        var (before, undone) = (Path.Combine(phone.Folder, "before.png"), Path.Combine(phone.Folder, "undone.png"));

        // the third port of 5 takes the texts AAA and BBB; the drawer closed, AAA touched, deleted, the deletion undone
        phone.Run([.. Phone.FirstRunAllPresets, "tap 18", "tap 9", "wait 2500", "tap 8", "tap 21", "wait 500", "tap 24", "wait 2500",
            "tap 14", "wait 1500", "tap 42", "wait 1500", "type 45 AAA", "wait", "tap 41", "wait 1500", "tap 45", "wait 1500",
            "type 46 BBB", "wait", "tap 43", "wait", "tap 40", "wait", $"png 15 {before}", "tap 7", "wait", "tap 3", "wait", $"png 14 {undone}"]);

        var top = new SKRectI(20, 530, 200, 635);
        Assert.Equal(Dark(before, top), Dark(undone, top));
    }

    [Fact]
    public void An_ean13_chosen_in_the_barcode_view_draws_from_its_typed_digits_and_letters_typed_for_it_show_the_apps_validation_message()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var ean = Path.Combine(phone.Folder, "ean.png");

        var output = phone.Run([.. BlankEditorWithAddMenu,
            "tap 21", "wait", "tap 25", "wait 1500", "pick 35 17", "wait", "type 29 590123412345", "wait 1000", $"png 14 {ean}",
            "type 29 12AB", "wait 1000"]);

        Assert.Contains("\"EAN-13\"", Phone.Screen(output, $"png 14 {ean}"));
        Assert.DoesNotContain("The barcode value is not valid.", Phone.Screen(output, $"png 14 {ean}"));
        Assert.True(Dark(ean, new SKRectI(0, 0, 630, 120)) > 5000, "the bars");
        Assert.Contains("\"The barcode value is not valid.\"", Phone.LastScreen(output));
    }

    [Fact]
    public void A_numeric_sequence_from_100_by_5_over_4_labels_gives_4_labels_the_last_115_and_a_hex_start_of_G2_shows_the_apps_message()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var last = Path.Combine(phone.Folder, "last.png");

        var output = phone.Run([.. BlankEditorWithAddMenu,
            "tap 39", "wait 1500", "tap 19", "wait 1500", "tap 33", "wait", "type 1 100", "wait", "tap 39", "wait", "type 1 5", "wait",
            "tap 37", "wait", "type 1 4", "wait", "tap 27", "wait 2000", "tap 6", "wait", "tap 6", "wait", $"png 27 {last}"]);
        var hex = phone.Run("tap 5", "wait 2000", "tap 15", "wait", "tap 39", "wait 1500", "tap 19", "wait 1500", "pick 31 3", "wait",
            "tap 33", "wait", "type 1 G2", "wait");

        Assert.Contains("Label \"100, 105, 110, 115\"", Phone.Screen(output, "type 1 4"));
        Assert.Equal(4, Phone.LastScreen(output).Split("PreviewLabelView").Length - 1);
        Assert.True(Dark(last, new SKRectI(0, 0, 630, 315)) > 3000, "115 drawn");
        Assert.Contains("Label \"Enter hexadecimal values (0-9, A-F) for the start and end values.\"", Phone.LastScreen(hex));
    }

    [Fact]
    public void A_text_added_after_backing_out_of_the_sequence_list_opens_the_text_drawer_not_the_sequence()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();

        // the add menu's Sequence, its list's back arrow, then the add menu's Text
        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 39", "wait 1500", "tap 18", "wait", "tap 18", "wait 2000"]);

        Assert.Contains("RichTextShape drawn", Phone.LastScreen(output));
        Assert.Contains("EditorEx \"Text\"", Phone.LastScreen(output));
        Assert.DoesNotContain("\"Start value\"", Phone.LastScreen(output));
    }

    [Fact]
    public void A_csv_file_and_an_excel_file_imported_into_a_text_give_a_label_a_row_of_the_chosen_column()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var files = phone.UserFiles;
        Directory.CreateDirectory(files);
        File.WriteAllText(Path.Combine(files, "rooms.csv"), "Name,Room\nPanel A,101\nPanel B,102\nPanel C,103\n");
        File.WriteAllText(Path.Combine(files, "broken.xlsx"), "not a workbook");
        WriteWorkbook(Path.Combine(files, "cables.xlsx"), ("Cable", "Length"), ("CBL-001", "12"), ("CBL-002", "7"), ("CBL-003", "25"), ("CBL-004", "3"));
        string[] spreadsheetFrom(int file) => ["tap 42", "wait 1500", "tap 19", "wait 1500", "tap 2", "wait 1500", $"tap {file}", "wait 2000"];

        var csv = phone.Run([.. BlankEditorWithAddMenu, .. spreadsheetFrom(6), "pick 36 Room", "wait", "tap 27", "wait 2000",
            "tap 6", "wait", "tap 6", "wait"]);
        // a broken workbook first (the app's message); the drawer's file row then takes the good one
        var excel = phone.Run(["tap 5", "wait 2000", "tap 15", "wait", .. spreadsheetFrom(4), "tap 1", "wait",
            "tap 29", "wait 1500", "tap 2", "wait 1500", "tap 5", "wait 2000", "tap 27", "wait 2000", "tap 6", "wait", "tap 6", "wait"]);

        Assert.Contains("Label \"101, 102, 103\"", Phone.Screen(csv, "pick 36 Room"));
        Assert.Equal(3, Phone.LastScreen(csv).Split("PreviewLabelView").Length - 1);
        Assert.Contains("\"The CSV file could not be read.\"", Phone.Screen(excel, "wait 2000", 2));
        Assert.Contains("Label \"CBL-001, CBL-002, CBL-003, CBL-004\"", Phone.Screen(excel, "wait 2000", 3));
        Assert.Equal(4, Phone.LastScreen(excel).Split("PreviewLabelView").Length - 1);
    }

    /// <summary>The first-time hint over the label editor area (the Lite app's) is set up on a timer that keeps ticking while
    /// the editor is not laid out: it stands at 0, 0 with no size then, and no scrims or bubble are built there yet.</summary>
    [Fact]
    public void The_first_time_hint_over_the_label_editor_area_waits_for_the_editor_to_be_laid_out()
    {
        AppResourcesTests.LoadApp();
        AndroidEssentials.Install();
        const System.Reflection.BindingFlags own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var page = (EditorPage)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(EditorPage));
        typeof(Maui.ContentPage).GetConstructor(Type.EmptyTypes)!.Invoke(page, null);
        typeof(EditorPage).GetMethod("InitializeComponent", own)!.Invoke(page, null);
        typeof(EditorPage).GetField("_firstTimeBubbleScrims", own)!.SetValue(page, new List<Maui.BoxView>());
        var layout = (Maui.AbsoluteLayout)page.Content;
        var children = layout.Children.Count;
        var setUp = typeof(EditorPage).GetMethod("SetUpFirstTimeElmLiteLabelEditorArea", own)!;

        Assert.True((bool)setUp.Invoke(page, null)!);
        Assert.Equal(children, layout.Children.Count);
        ((Microsoft.Maui.IView)page.FindByName("EditorControl")).Arrange(new(20, 60, 371, 700));
        Assert.False((bool)setUp.Invoke(page, null)!);
        Assert.Equal(children + 5, layout.Children.Count);
    }

    /// <summary>A one-sheet Excel workbook (xlsx) of inline strings.</summary>
    static void WriteWorkbook(string path, params (string, string)[] rows)
    {
        using var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create);
        void Add(string name, string xml)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }
        const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", rels = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
            + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
        Add("_rels/.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rels}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Add("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rels}\"><sheets><sheet name=\"Cables\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
        Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rels}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
        var data = string.Concat(rows.Select((row, r) => $"<row r=\"{r + 1}\"><c r=\"A{r + 1}\" t=\"inlineStr\"><is><t>{row.Item1}</t></is></c><c r=\"B{r + 1}\" t=\"inlineStr\"><is><t>{row.Item2}</t></is></c></row>"));
        Add("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData>{data}</sheetData></worksheet>");
    }
}
