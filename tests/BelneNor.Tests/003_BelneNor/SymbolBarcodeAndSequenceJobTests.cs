using BelneNor.Tests.Full;
using SkiaSharp;
using Xunit;
using ZXing;
using static BelneNor.Tests.App.EditorJobTests;

namespace BelneNor.Tests.App;

/// <summary>
/// The editor's symbol, two-dimensional barcode and alphanumeric sequence jobs through the program as it
/// starts, on a fresh phone whose user has seen the input types hints.
/// </summary>
[Collection("Android host")]
public class SymbolBarcodeAndSequenceJobTests
{
    [Fact]
    public void A_symbol_found_by_a_keyword_is_placed_on_the_label_and_a_search_matching_nothing_lists_none()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();

        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 24", "wait 2000", "tap 18", "wait",
            "type 18 zebra", "wait 1400", "type 18 helmet", "wait 1300", "tap 19", "wait 1200"]);

        Assert.DoesNotContain("AddSvgCommand", output);
        Assert.DoesNotContain("ImageShape", Phone.Screen(output, "wait 1400"));
        Assert.Contains("ImageShape drawn 68x68", Phone.Screen(output, "wait 1300"));
        Assert.Contains("ImageShape drawn 115x115", Phone.LastScreen(output));
    }

    /// <summary>The two-dimensional code a PNG shows, read with ZXing (dark pixels on white, a quiet zone around).</summary>
    static string Read(string png)
    {
        using var bitmap = SKBitmap.Decode(png);
        int q = 40, w = bitmap.Width + 2 * q, h = bitmap.Height + 2 * q;
        var pixels = Enumerable.Repeat((byte)255, w * h).ToArray();
        for (var y = 0; y < bitmap.Height; y++)
            for (var x = 0; x < bitmap.Width; x++)
                if (bitmap.GetPixel(x, y) is { Alpha: > 128 } c && c.Red + c.Green + c.Blue < 200)
                    pixels[(y + q) * w + x + q] = 0;
        var source = new RGBLuminanceSource(pixels, w, h, RGBLuminanceSource.BitmapFormat.Gray8);
        return new MultiFormatReader().decode(new BinaryBitmap(new ZXing.Common.HybridBinarizer(source)),
            new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } })?.Text;
    }

    [Fact]
    public void A_qr_code_of_a_url_and_a_data_matrix_draw_their_modules_and_open_their_drawer_as_a_code_128_after_them_does()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var (qr, dataMatrix) = (Path.Combine(phone.Folder, "qr.png"), Path.Combine(phone.Folder, "dm.png"));

        // the barcode list's items after its header: Data Matrix the 11th, Code 128 the 7th
        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 21", "wait", "tap 43", "wait 1500",
            "type \"EditorEx\" https://example.com/belnenor", "wait 1500", $"png 15 {qr}", "tap \"Ignore\"", "wait",
            "tap \"fab_add.png\"", "wait 1000", "tap \"Barcode\"", "wait", "tap 30", "wait 1500",
            "type \"EditorEx\" DM-0042 BELNENOR", "wait 1500", $"png 16 {dataMatrix}", "tap \"Ignore\"", "wait",
            "tap \"fab_add.png\"", "wait 1000", "tap \"Barcode\"", "wait", "tap 27", "wait 1500"]);

        Assert.DoesNotContain("ShowBottomSlideViewCommand", output);
        // the square of modules alone, no text beside it
        Assert.Contains("BarcodeShape drawn 145x145", Phone.Screen(output, $"png 15 {qr}"));
        Assert.Contains("\"Barcode\"", Phone.Screen(output, $"png 15 {qr}"));
        Assert.Equal("https://example.com/belnenor", Read(qr));
        Assert.Equal("DM-0042 BELNENOR", Read(dataMatrix));
        Assert.Contains("\"Code 128 Default\"", Phone.LastScreen(output));
    }

    /// <summary>
    /// The barcode types the library did not draw: a GS1 DataBar and a MicroPDF417 from the add menu, a
    /// Code 11 from the drawer's symbology picker; the add menu's list still opens once GS1-128 is its default.
    /// </summary>
    [Fact]
    public void A_gs1_databar_and_a_micro_pdf417_from_the_add_menu_and_a_code_11_from_the_symbology_picker_draw_and_the_list_opens_after_a_gs1_128()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();
        var dataBar = Path.Combine(phone.Folder, "databar.png");

        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 21", "wait", "tap \"GS1 DataBar\"", "wait 1500",
            // its density raised four steps, for modules wide enough to read on the drawing
            "tap 40", "tap 40", "tap 40", "tap 40", "wait 1500", $"png 15 {dataBar}", "pick 35 Code 11", "wait 1500",
            "tap \"fab_add.png\"", "wait 1000", "tap \"Barcode\"", "wait", "tap \"MicroPDF417\"", "wait 1500",
            // a GS1-128, then the barcode list once more, which opens with GS1-128 as its default
            "tap \"fab_add.png\"", "wait 1000", "tap \"Barcode\"", "wait", "tap \"GS1-128\"", "wait 1500",
            "tap \"fab_add.png\"", "wait 1000", "tap \"Barcode\"", "wait"]);

        Assert.Equal("00000000001236", Read(dataBar));
        Assert.Contains("Picker \"\": \"Code 11\"", Phone.Screen(output, "pick 35 Code 11"));
        Assert.DoesNotContain("Exception", output.Replace("HttpRequestException", ""));
        Assert.Equal(3, Phone.LastScreen(output).Split("BarcodeShape drawn").Length - 1);
        Assert.Contains("Label \"GS1 DataBar\"", Phone.LastScreen(output));
    }

    [Fact]
    public void An_alphanumeric_sequence_from_K8_over_4_labels_counts_K8_K9_KA_KB()
    {
        using var phone = PhoneThatHasSeenTheInputTypesHints();

        var output = phone.Run([.. BlankEditorWithAddMenu, "tap 39", "wait 1500", "tap 19", "wait 1500", "pick 31 2", "wait",
            "tap 33", "wait", "type 1 K8", "wait", "tap 37", "wait", "type 1 4", "wait", "tap 27", "wait 2000", "tap 6", "wait", "tap 6", "wait"]);

        Assert.Contains("Label \"K8, K9, KA, KB\"", Phone.Screen(output, "type 1 4"));
        Assert.Equal(4, Phone.LastScreen(output).Split("PreviewLabelView").Length - 1);
    }
}
