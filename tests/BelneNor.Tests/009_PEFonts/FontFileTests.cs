/*
 * Checks FontFile.MatchesFontFile in its exact and loose modes, each time comparing a fixed wanted
 * font with candidates built by the Font helper.
 */
using PE.Fonts;
using Xunit;

namespace BelneNor.Tests.Fonts;

public class FontFileTests
{
    private static FontFile Font(string fullName, string family, bool bold = false, bool italic = false, string path = null) =>
        new FontFile { FullFontName = fullName, FontFamily = family, SupportsBold = bold, SupportsItalic = italic, Path = path };

    /// <summary>
    /// In exact mode the names match ignoring case, and bold and italic must both agree. The
    /// candidate's different path still matches, so the path is not compared.
    /// </summary>
    [Theory]
    [InlineData("Arial", "Arial", false, false, true)]
    [InlineData("ARIAL", "arial", false, false, true)]
    [InlineData("Arial", "Arial", true, false, false)]
    [InlineData("Arial", "Arial", false, true, false)]
    [InlineData("Arial", "Arial Nova", false, false, false)]
    [InlineData("Arial Bold", "Arial", false, false, false)]
    public void MatchesFontFile_ExactMatch_NeedsNamesAndStylesAlike(string fullName, string family, bool bold, bool italic, bool matches)
    {
        var wanted = Font("Arial", "Arial", path: "/system/fonts/Arial.ttf");

        Assert.Equal(matches, wanted.MatchesFontFile(Font(fullName, family, bold, italic, "/other/path.ttf"), exactMatch: true));
    }

    /// <summary>
    /// The wanted font is bold but the candidates are not, and they still match, so loose mode
    /// ignores styles. An equal full name or an equal family is enough, while Roboto has neither.
    /// </summary>
    [Theory]
    [InlineData("Arial Bold", "Arial", true)]
    [InlineData("arial", "Arial Nova", true)]
    [InlineData("Roboto", "Roboto", false)]
    public void MatchesFontFile_Loose_FullNameOrFamilyIsEnough(string fullName, string family, bool matches)
    {
        var wanted = Font("Arial", "Arial", bold: true);

        Assert.Equal(matches, wanted.MatchesFontFile(Font(fullName, family), exactMatch: false));
    }
}
