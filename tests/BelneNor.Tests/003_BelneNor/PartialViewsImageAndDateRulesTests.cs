/*
 * Runs flat grey BGRA buffers through the monochromizer and counts the black pixels that come out.
 * It also builds date/time expressions token by token to check their format string and how they
 * compare.
 */
using CymeNia.UDF.Databinding.DateTimeData;
using ImageProcessing;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// Rules the object views rest on: a new image is monochromized by ordered dither (NewObjectView),
/// the date/time tab compares formats by their written tokens (DateTimeTabPropertyView).
/// </summary>
public class PartialViewsImageAndDateRulesTests
{
    /// <summary>
    /// Each pixel is four bytes: blue, green and red all set to the level, and alpha at 255. So
    /// Grey(100, 4) is 16 bytes.
    /// </summary>
    static byte[] Grey(byte level, int pixels) =>
        Enumerable.Range(0, pixels).SelectMany(_ => new[] { level, level, level, (byte)255 }).ToArray();

    /// <summary>
    /// Reads only the first byte of each four-byte pixel, and counts the pixel as black when that
    /// byte is 0.
    /// </summary>
    static int BlackPixels(byte[] bgra) => Enumerable.Range(0, bgra.Length / 4).Count(i => bgra[i * 4] == 0);

    /// <summary>
    /// A 4 by 4 image has 16 pixels. Level 0 gives all 16 black, 255 gives none, and mid grey 128
    /// gives half of them, 8.
    /// </summary>
    [Theory]
    [InlineData(0, 16)]
    [InlineData(128, 8)]
    [InlineData(255, 0)]
    public void OrderedDither_TurnsGreyIntoAPatternOfDots_InProportionToItsDarkness(byte level, int black)
    {
        var monochromizer = new Monochromizer(new ParallelConfigInfo(1, 0));

        var result = monochromizer.GetMonochromizedImage(MonochromizationMode.OrderedDither, Grey(level, 16), 4, 4, new ImageProcessParameters());

        Assert.Equal(black, BlackPixels(result));
    }

    [Fact]
    public void Thresholding_IsTheBrightnessContrastThreshold()
    {
        var monochromizer = new Monochromizer(new ParallelConfigInfo(1, 0));
        var parameters = new ImageProcessParameters(0.5, 0.75, 0.5);
        var pixels = Grey(100, 4).Concat(Grey(160, 4)).ToArray();

        Assert.Equal(
            monochromizer.GetMonochromizedImage(MonochromizationMode.AlgorithmC, pixels, 8, 1, parameters),
            monochromizer.GetMonochromizedImage(MonochromizationMode.Thresholding, pixels, 8, 1, parameters));
    }

    [Fact]
    public void DateTimeExpression_IsWrittenInItsTokensTexts_AndComparedByThemWhateverTheDate()
    {
        var first = new DateTimeExpression();
        first.AddToken(new CommandToken("dd", false, new DateTime(2020, 1, 2), 0));
        first.AddToken(new LiteralToken("/", 2));
        first.AddToken(new CommandToken("MM", false, new DateTime(2020, 1, 2), 3));
        // The clone's command tokens are given another date. Its written tokens stay dd/MM, so
        // CommandsEqual must still hold.
        var sameFormatOtherDate = first.Clone();
        foreach (var token in sameFormatOtherDate.Tokens.OfType<CommandToken>())
            token.Date = new DateTime(2024, 5, 6);
        var otherFormat = new DateTimeExpression();
        otherFormat.AddToken(new CommandToken("d", false, new DateTime(2020, 1, 2), 0));

        Assert.Equal("dd/MM", first.Format);
        Assert.True(first.CommandsEqual(sameFormatOtherDate));
        Assert.False(first.CommandsEqual(otherFormat));
        // A null expression gives false rather than an exception.
        Assert.False(first.CommandsEqual(null));
    }
}
