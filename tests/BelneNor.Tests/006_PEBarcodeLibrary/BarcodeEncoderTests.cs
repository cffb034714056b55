using System.Collections;
using CymeNia.Common;
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.Encoders.Linear;
using PE.BarcodeLibrary.Encoders.TwoDimensional;
using PE.BarcodeLibrary.Droid.Renderers;
using PE.BarcodeLibrary.Renderers;
using PE.Renderers;
using BelneNor.Tests.Renderers;
using SkiaSharp;
using System.Drawing;
using Xunit;
using ZXing;
using ZXing.Common;
using BitArray = System.Collections.BitArray;

namespace BelneNor.Tests.Barcodes;

[Collection(nameof(DI))]
public class BarcodeEncoderTests
{
    private static string Modules(BarcodeModel model) =>
        string.Concat(((LinearBarcodeModel)model).GetBlocks().Select(b => b.IsFilled() ? '1' : '0'));

    /// <summary>
    /// GS1 mod 10: digits weighted 3 and 1 from the right, the check digit brings the sum to a
    /// multiple of 10 (published examples). The EAN/UPC symbols end in the right-hand (R) pattern
    /// of the check digit before the end guard 101.
    /// </summary>
    [Theory]
    [InlineData(BarcodeType.EAN13, "400638133393", "1", "1100110")]
    [InlineData(BarcodeType.EAN8, "7351353", "7", "1000100")]
    [InlineData(BarcodeType.UPCA, "03600029145", "2", "1101100")]
    [InlineData(BarcodeType.ITF14, "1540014128876", "3", null)]
    public void Encode_Gs1Mod10Types_AppendTheMod10CheckDigit(BarcodeType type, string data, string check, string checkPattern)
    {
        BarcodeModel model = BarcodeEncoder.Encode(type, data);

        Assert.Equal(check, model.CheckDigit);
        if (checkPattern != null)
        {
            string modules = Modules(model);
            Assert.StartsWith("101", modules);
            Assert.EndsWith(checkPattern + "101", modules);
        }
    }

    /// <summary>
    /// Code 128: start value plus each symbol value times its position, modulo 103. "PJJ123C" in
    /// code set B: 104 + 48 + 2*42 + 3*42 + 4*17 + 5*18 + 6*19 + 7*35 = 879, 879 mod 103 = 55. An
    /// even run of digits goes in code set C: 105 + 12 + 2*34 + 3*56 = 353, mod 103 = 44.
    /// </summary>
    [Theory]
    [InlineData("PJJ123C", "55", "11010010000")]
    [InlineData("123456", "44", "11010011100")]
    public void Encode_Code128_StartsInTheRightCodeSetAndAppendsMod103(string data, string check, string startPattern)
    {
        BarcodeModel model = BarcodeEncoder.Encode(BarcodeType.Code128, data);

        Assert.Equal(check, model.CheckDigit);
        string modules = Modules(model);
        Assert.StartsWith(startPattern, modules);
        Assert.EndsWith("1100011101011", modules);
        // Start, one symbol a character (B) or a digit pair (C), check: 11 modules each.
        int symbols = data.All(char.IsAsciiDigit) ? data.Length / 2 : data.Length;
        Assert.Equal((symbols + 2) * 11 + 13, modules.Length);
    }

    /// <summary>
    /// Character-value checks: Code 39 mod 43 ("CODE39": 12+24+13+14+3+9 = 75, 75 mod 43 = 32,
    /// "W"), Code 93's two mod 47 characters ("TEST93": C = 464 mod 47 = 41 "+", K = 617 mod 47 =
    /// 6), Interleaved 2 of 5 mod 10 ("1234567": 60, check 0).
    /// </summary>
    [Theory]
    [InlineData(BarcodeType.Code39, "CODE39", CheckDigitAlgorithm.MOD43, "W")]
    [InlineData(BarcodeType.Code93, "TEST93", CheckDigitAlgorithm.BIMOD47, "+6")]
    [InlineData(BarcodeType.Interleaved2of5, "1234567", CheckDigitAlgorithm.MOD10, "0")]
    public void Encode_CharacterValueChecks_FollowTheirRule(BarcodeType type, string data, CheckDigitAlgorithm algorithm, string check)
    {
        BarcodeModel model = BarcodeEncoder.Encode(type, data, algorithm);

        Assert.Equal(check, model.CheckDigit);
        Assert.Equal(data, model.HumanReadableText);
    }

    /// <summary>
    /// Two-dimensional symbols read back to their data with ZXing's readers.
    /// </summary>
    [Theory]
    [InlineData(BarcodeType.DataMatrix, "BELNENOR 0123456789 label", BarcodeFormat.DATA_MATRIX, 1)]
    [InlineData(BarcodeType.PDF417, "BELNENOR label printing", BarcodeFormat.PDF_417, 3)]
    [InlineData(BarcodeType.Aztec, "BELNENOR Aztec", BarcodeFormat.AZTEC, 1)]
    public void Encode_MatrixTypes_ReadBackToTheData(BarcodeType type, string data, BarcodeFormat format, int rowHeight)
    {
        var model = (MatrixBarcodeModel)BarcodeEncoder.Encode(type, data);

        Assert.Equal(data, Decode(model.DataMatrix, format, rowHeight));
    }

    [Fact]
    public void Encode_GS1DataMatrix_StartsWithFnc1AndReadsBackTheElementStrings()
    {
        var model = (MatrixBarcodeModel)BarcodeEncoder.Encode(BarcodeType.GS1DataMatrix, "(01)09506000134352(10)ABC123");

        // ZXing reports a leading FNC1 as the GS1 symbology identifier "]d2" and, like any FNC1,
        // as a GS character.
        Result result = Read(model.DataMatrix, BarcodeFormat.DATA_MATRIX, 1);
        Assert.Equal("]d2", result.ResultMetadata[ResultMetadataType.SYMBOLOGY_IDENTIFIER]);
        Assert.Equal("\u001D010950600013435210ABC123", result.Text);
    }

    [Theory]
    [InlineData(BarcodeType.EAN13, "40063813339A")]
    [InlineData(BarcodeType.UPCA, "0360002914521")]
    [InlineData(BarcodeType.Code128, "ÄÖÜ")]
    [InlineData(BarcodeType.Interleaved2of5, "12AB")]
    [InlineData(BarcodeType.Code39, "A#B")]
    [InlineData(BarcodeType.Code11, "12A4")]
    [InlineData(BarcodeType.PharmaCode, "2")]
    [InlineData(BarcodeType.PharmaCode, "131071")]
    [InlineData(BarcodeType.Dutch_post, "1231fz13")]
    [InlineData(BarcodeType.Dutch_post, "1231 FZ")]
    [InlineData(BarcodeType.GS1Databar, "12345678901234")]
    [InlineData(BarcodeType.GS1Databar, "12A")]
    [InlineData(BarcodeType.GS1Databar, "123456789012345")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "(19)123")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "(11)99123")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "X(10)A")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "ABC")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "(99)")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "(01)09506000134353")]
    [InlineData(BarcodeType.Gs1DatabarExpanded, "(90)%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%")]
    public void Encode_InvalidValue_IsRefused(BarcodeType type, string data)
    {
        Assert.False(BarcodeEncoder.IsValid(type, data));
        Assert.ThrowsAny<ArgumentException>(() => BarcodeEncoder.Encode(type, data));
    }

    /// <summary>
    /// MicroPDF417, which ZXing does not read, against zint 2.11.1 (`zint -b 84 --cols=N -d DATA
    /// --dump`, each row's hex without spaces): text (2 x 8), numeric (3 x 8) and byte (4 x 4)
    /// compaction.
    /// </summary>
    [Theory]
    [InlineData(2, "Hello World", "C8A18C9EC9CC8A E8BD1B164FCE8A ECA7DA13D8CECA CCA2141A18ECCA DCBD865FB94DCA DEA3EED1F68DEA CEA22413608CEA EEB91CDE504EEA")]
    [InlineData(3, "12345678901234567890", "CEA7BD10B49983C5799D4 EEBECCD0964E83F699DD4 E6A382D0D5B1E31F25CD4 F6A18C91D766721199ED4 F2BF7491957883CB0DE54 E2AF361115E0DA0CB9C54 C2AD82131482837681854 C6B1BC9397E753E2B18D4")]
    [InlineData(4, "ÄÖÜäöü", "D3A7E8D6F849DB8C7547C6D22 D32377D46F89D31F258F92D62 D1237B908D8993B9418518D72 D1A1D7DA3CC99BC245767ED7A")]
    public void Encode_MicroPDF417_MatchesAnIndependentEncoding(int columns, string data, string rows)
    {
        var model = (MatrixBarcodeModel)BarcodeEncoder.Encode(BarcodeType.MicroPDF417, $"{{ROWLEN={columns}}}{data}");

        string Hex(BitArray row) => string.Concat(Enumerable.Range(0, (row.Length + 3) / 4)
            .Select(n => "0123456789ABCDEF"[Enumerable.Range(0, 4).Sum(b => 4 * n + b < row.Length && row[4 * n + b] ? 8 >> b : 0)]));
        Assert.Equal(rows, string.Join(" ", model.DataMatrix.Select(Hex)));
    }

    /// <summary>
    /// The largest MicroPDF417 symbol (4 x 44) holds 126 data codewords: the text latch and 250
    /// capitals, two to a codeword, but not 251.
    /// </summary>
    [Fact]
    public void IsValid_MicroPDF417_RefusesDataBeyondTheLargestSymbol()
    {
        Assert.True(BarcodeEncoder.IsValid(BarcodeType.MicroPDF417, new string('A', 250)));
        Assert.False(BarcodeEncoder.IsValid(BarcodeType.MicroPDF417, new string('A', 251)));
    }

    /// <summary>
    /// Code 11, Pharmacode and KIX, which ZXing does not read, against zint 2.11.1's encodings
    /// (zint -b 1 [--vers=1], -b 51, -b 90 -d DATA --dump): Code 11's modules with a wide element of
    /// two, its C (--vers=1) and past 10 characters K too ("107": a C worth 10 is '-'); Pharmacode's
    /// narrow bar, space and wide bar of 1, 2 and 3 modules; KIX's bars as T(racker), A(scender),
    /// D(escender) or F(ull), read from zint's top and bottom rows.
    /// </summary>
    [Theory]
    [InlineData(BarcodeType.Code11, "123-45", "5", "1011001011010110100101101100101010110101011011011011010110110101011001")]
    [InlineData(BarcodeType.Code11, "107", "-", "101100101101011010101101010011010110101011001")]
    [InlineData(BarcodeType.Code11, "0123456789-12", "71", "101100101010110110101101001011011001010101101101101101010011010101001101101001011010101011010110101101001011010100110110101101011001")]
    [InlineData(BarcodeType.PharmaCode, "91", "", "1001110011100111001001")]
    [InlineData(BarcodeType.PharmaCode, "131070", "", "111001110011100111001110011100111001110011100111001110011100111001110011100111")]
    [InlineData(BarcodeType.Dutch_post, "1231FZ13XHS", "", "TDAFTDFADTAFTDAFDAADFFTTTDAFDTAFFATDDFATFTFT")]
    public void Encode_TypesZXingDoesNotRead_MatchZint(BarcodeType type, string data, string check, string drawn)
    {
        var model = (LinearBarcodeModel)BarcodeEncoder.Encode(type, data, type == BarcodeType.Code11 ? CheckDigitAlgorithm.MOD11 : CheckDigitAlgorithm.None);

        Assert.Equal(check, model.CheckDigit);
        Assert.Equal(drawn, model.GetMaxBarHeight() > 0
            ? string.Concat(model.GetBlocks().Where(b => b.IsFilled()).Select(b => "TADF"[b.GetHeight()]))
            : string.Concat(model.GetBlocks().Select(b => new string(b.IsFilled() ? '1' : '0', b.IsWide() ? 2 : 1))));
    }

    /// <summary>
    /// A 4-state model's bars: the tracker is the middle third of the height, an ascender reaches
    /// the top, a descender the bottom, a full bar both. "0A": T T F F D A D A.
    /// </summary>
    [Fact]
    public void Draw_FourStateModel_DrawsItsBarsAtTheirFourHeights()
    {
        using var bitmap = new SKBitmap(30, 30);
        using (var context = new SkiaDrawingContext(bitmap, 96, 96))
            new LinearBarcodeRenderer(2, 2, 30, 0).Draw(context, new SolidColorBrush(Color.Black), null, BarcodeEncoder.Encode(BarcodeType.Dutch_post, "0A"));

        var bars = Enumerable.Range(0, 8).Select(i => Enumerable.Range(0, 30).Where(y => bitmap.GetPixel(4 * i, y).Alpha > 0).ToList())
            .Select(ink => (ink.Min(), ink.Max()));
        Assert.Equal([(10, 19), (10, 19), (0, 29), (0, 29), (10, 29), (0, 19), (10, 29), (0, 19)], bars);
    }

    /// <summary>
    /// An EAN-13 with a 5-digit add-on, digits below (AutoText) or above (AutoTextTop): the text
    /// areas measured for it hold no ink of the bars drawn with space for that text.
    /// </summary>
    [Theory]
    [InlineData(PositionPoint.AutoText)]
    [InlineData(PositionPoint.AutoTextTop)]
    public void DrawWithSpaceForText_AddonSymbol_LeavesItsMeasuredTextAreasFree(PositionPoint position)
    {
        BarcodeModel model = BarcodeEncoder.Encode(BarcodeType.EAN13Ext5, "40063813339312345");
        var renderer = new LinearWithAddonBarcodeRenderer(1, 1, 30, 0);
        using var bitmap = new SKBitmap(150, 50);
        using (var context = new SkiaDrawingContext(bitmap, 96, 96))
            renderer.DrawWithSpaceForText(context, new SolidColorBrush(Color.Black), null, model, 0, 10, position);

        Assert.All(renderer.MeasureSpaceForText(model, 0, 10, position), area =>
            Assert.DoesNotContain(Enumerable.Range((int)area.Left, (int)area.Width).SelectMany(x => Enumerable.Range((int)area.Top, (int)area.Height).Select(y => (x, y))),
                p => bitmap.GetPixel(p.x, p.y).Alpha > 0));
    }

    /// <summary>
    /// An add-on barcode with its digits above and a text offset: the main symbol's guard bars,
    /// taller than its data bars, end with them.
    /// </summary>
    [Fact]
    public void DrawWithSpaceForText_AddonSymbolTextAbove_EndsGuardsWithTheDataBars()
    {
        BarcodeModel model = BarcodeEncoder.Encode(BarcodeType.EAN13Ext5, "40063813339312345");
        using var bitmap = new SKBitmap(190, 60);
        using (var context = new SkiaDrawingContext(bitmap, 96, 96))
            new LinearWithAddonBarcodeRenderer(2, 2, 30, 0).DrawWithSpaceForText(context, new SolidColorBrush(Color.Black), null, model, 3, 10, PositionPoint.AutoTextTop);

        var bottoms = Enumerable.Range(0, 190).Select(x => Enumerable.Range(0, 60).LastOrDefault(y => bitmap.GetPixel(x, y).Alpha > 0)).Where(y => y > 0);
        Assert.Single(bottoms.Distinct());
    }

    /// <summary>
    /// The text offset counts in thin widths: text measured below the bars stands as far off them
    /// as drawing sets the bars below text above (thin width 2, offset 3: 6 dots).
    /// </summary>
    [Fact]
    public void MeasureSpaceForText_TextBelow_StandsOffTheBarsAsFarAsDrawnTextAbove()
    {
        BarcodeModel model = BarcodeEncoder.Encode(BarcodeType.EAN13, "400638133393");
        var renderer = new LinearBarcodeRenderer(2, 2, 30, 0);
        using var bitmap = new SKBitmap(200, 50);
        using (var context = new SkiaDrawingContext(bitmap, 96, 96))
            renderer.DrawWithSpaceForText(context, new SolidColorBrush(Color.Black), null, model, 3, 10, PositionPoint.AutoTextTop);

        int barsTop = Enumerable.Range(0, 200).Max(x => Enumerable.Range(0, 50).FirstOrDefault(y => bitmap.GetPixel(x, y).Alpha > 0));
        Assert.Equal(30 + barsTop - 10, renderer.MeasureSpaceForText(model, 3, 10, PositionPoint.AutoText)[1].Y);
    }

    /// <summary>
    /// A type the pickers name alone draws as the type it is named for: Cumtd 128 C pads an odd run
    /// of digits and leaves the check character out of its text as Code 128 C does.
    /// </summary>
    [Fact]
    public void Render_Cumtd128C_DrawsAsCode128C()
    {
        RenderTestServices.Register();
        SKBitmap Drawn(BarcodeType type)
        {
            BarcodeEntity barcode = MakeCoreEntities.CreateBarcode(RenderTestServices.NewRegion(), new RectangleF(0.25f, 0.25f, 2f, 0.6f));
            barcode.BarcodeType = type;
            barcode.Value = "12345";
            return RenderTestServices.Render([barcode], 3, 1);
        }

        using SKBitmap code128C = Drawn(BarcodeType.Code128C), cumtd128C = Drawn(BarcodeType.Cumtd128C);
        Assert.False(RenderTestServices.InkBounds(code128C, new RectangleF(0, 0, 288, 96)).IsEmpty);
        Assert.Equal(code128C.Bytes, cumtd128C.Bytes);
    }

    /// <summary>
    /// A short human readable text set to the bottom right stands under the right half of the bars,
    /// to the bottom left under the left half.
    /// </summary>
    [Theory]
    [InlineData(PositionPoint.BottomRight)]
    [InlineData(PositionPoint.BottomLeft)]
    public void Render_HumanReadableText_IsAlignedToItsCorner(PositionPoint location)
    {
        RenderTestServices.Register();
        BarcodeEntity barcode = MakeCoreEntities.CreateBarcode(RenderTestServices.NewRegion(), new RectangleF(0.25f, 0.25f, 2.5f, 0.6f));
        barcode.BarcodeType = BarcodeType.Code128;
        barcode.Value = "1";
        barcode.HumanReadableLocation = location;
        using SKBitmap drawn = RenderTestServices.Render([barcode], 3, 1);

        Rectangle bars = RenderTestServices.InkBounds(drawn, new RectangleF(0, 0, 288, 40));
        Rectangle text = RenderTestServices.InkBounds(drawn, new RectangleF(0, 72, 288, 24));
        Assert.Equal(location == PositionPoint.BottomRight, text.Left + text.Width / 2 > bars.Left + bars.Width / 2);
    }

    /// <summary>
    /// An EAN-13's digits set between its guards (its default) stand in their groups across the
    /// bars: the last group under the right quarter, not all at the left edge.
    /// </summary>
    [Fact]
    public void Render_Ean13TextBetweenTheGuards_SpreadsItsGroupsUnderTheBars()
    {
        RenderTestServices.Register();
        BarcodeEntity barcode = MakeCoreEntities.CreateBarcode(RenderTestServices.NewRegion(), new RectangleF(0.25f, 0.25f, 2.5f, 0.6f));
        barcode.BarcodeType = BarcodeType.EAN13;
        barcode.Value = "400638133393";
        barcode.HumanReadableLocation = PositionPoint.AutoText;
        using SKBitmap drawn = RenderTestServices.Render([barcode], 3, 1);

        Rectangle bars = RenderTestServices.InkBounds(drawn, new RectangleF(0, 0, 288, 60));
        Rectangle text = RenderTestServices.InkBounds(drawn, new RectangleF(0, 76, 288, 20));
        Assert.InRange(text.Right, bars.Left + bars.Width * 3 / 4, bars.Right);
    }

    /// <summary>
    /// A UPC-A at 10 mil, whose 12 point digits are wider than the room between its guards, is
    /// drawn with its digits made smaller until they fit: still there to read under the bars.
    /// </summary>
    [Fact]
    public void Render_UpcaWhoseDigitsDoNotFit_DrawsThemSmallerUnderTheBars()
    {
        RenderTestServices.Register();
        BarcodeEntity barcode = MakeCoreEntities.CreateBarcode(RenderTestServices.NewRegion(), new RectangleF(0.25f, 0.25f, 2f, 0.6f));
        barcode.BarcodeType = BarcodeType.UPCA;
        barcode.Value = "03600029145";
        barcode.Density = 0.01;
        Task<SKBitmap> drawing = Task.Run(() => RenderTestServices.Render([barcode], 3, 1));

        Assert.True(drawing.Wait(TimeSpan.FromSeconds(30)), "the drawing never ended");
        using SKBitmap drawn = drawing.Result;
        Rectangle bars = RenderTestServices.InkBounds(drawn, new RectangleF(0, 0, 288, 62));
        Rectangle text = RenderTestServices.InkBounds(drawn, new RectangleF(0, 62, 288, 34));
        Assert.False(bars.IsEmpty);
        Assert.InRange(text.Height, 10, 20);
    }

    private static string Decode(IList<BitArray> rows, BarcodeFormat format, int rowHeight) => Read(rows, format, rowHeight).Text;

    private static Result Read(IList<BitArray> rows, BarcodeFormat format, int rowHeight)
    {
        const int scale = 4, quiet = 4;
        int width = (rows[0].Length + 2 * quiet) * scale;
        int height = (rows.Count * rowHeight + 2 * quiet) * scale;
        var pixels = Enumerable.Repeat((byte)255, width * height).ToArray();
        for (int r = 0; r < rows.Count; r++)
            for (int c = 0; c < rows[r].Length; c++)
                if (rows[r][c])
                    for (int y = 0; y < rowHeight * scale; y++)
                        for (int x = 0; x < scale; x++)
                            pixels[((quiet + r * rowHeight) * scale + y) * width + (quiet + c) * scale + x] = 0;

        var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
        var hints = new Dictionary<DecodeHintType, object> { { DecodeHintType.POSSIBLE_FORMATS, new List<BarcodeFormat> { format } }, { DecodeHintType.TRY_HARDER, true } };
        Result result = new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)), hints);
        Assert.NotNull(result);
        return result;
    }

    /// <summary>
    /// GS1 DataBar Omnidirectional reads back (ZXing's RSS-14 reader) as the GTIN: a short item
    /// number padded with zeros, "(01)" taken off, the GS1 mod 10 check digit (6, 2, 7) added.
    /// </summary>
    [Theory]
    [InlineData("123", "00000000001236")]
    [InlineData("(01)09506000134352", "09506000134352")]
    [InlineData("9999999999999", "99999999999997")]
    public void Encode_Gs1Databar_ReadsBackAsTheGtin(string data, string gtin)
    {
        var model = (LinearBarcodeModel)BarcodeEncoder.Encode(BarcodeType.GS1Databar, data);

        Assert.Equal(gtin, Decode([Row(model)], BarcodeFormat.RSS_14, 30));
        Assert.Equal("(01)" + gtin, model.GetHumanReadableTextWithCheckDigit());
    }

    /// <summary>
    /// GS1 DataBar Expanded reads back (ZXing's RSS Expanded reader) as the element strings: a
    /// leading GTIN compacted, digits, a last digit alone, lower case and marks, an FNC1 after the
    /// variable length (21), upper case, and more than 14 symbol characters.
    /// </summary>
    [Theory]
    [InlineData("(01)09506000134352(10)ABC123")]
    [InlineData("(01)09506000134352(3103)001750")]
    [InlineData("(01)09506000134352(10)1")]
    [InlineData("(21)x%1234(10)AB-12/")]
    [InlineData("(90)ABCDEFGHIJKLMNOPQRSTUVWXYZ0123")]
    public void Encode_Gs1DatabarExpanded_ReadsBackAsTheElementStrings(string data)
    {
        BarcodeModel model = BarcodeEncoder.Encode(BarcodeType.Gs1DatabarExpanded, data);

        Assert.Equal(data, Decode([Row(model)], BarcodeFormat.RSS_EXPANDED, 30));
    }

    private static BitArray Row(BarcodeModel model) =>
        new(((LinearBarcodeModel)model).GetBlocks().Select(b => b.IsFilled()).ToArray());
}
