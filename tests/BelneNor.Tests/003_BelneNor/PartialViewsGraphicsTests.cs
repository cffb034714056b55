/*
 * Loads the app assembly's embedded symbol metadata into ManageGraphics for a chosen culture, then
 * checks category display names, the files listed under the monochrome categories, and what
 * SvgSearchViewModel returns for typed text. Each test builds its own ManageGraphics through Load.
 */
using System.Globalization;
using GraphicManager;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// The graphics metadata 003 ships for the symbol picker (NewSvgView) and its search (SvgSearchViewModel), read by the
/// name NewObjectView asks for.
/// </summary>
public class PartialViewsGraphicsTests
{
    static ManageGraphics Load(string culture)
    {
        var graphics = new ManageGraphics(CultureInfo.CreateSpecificCulture(culture));
        // The resource stream is disposed when Load returns, so LoadMetadata must finish reading
        // it before then.
        using var stream = typeof(AppConstants).Assembly.GetManifestResourceStream(AppConstants.SVGMetadataFileResourceName);
        graphics.LoadMetadata(stream);
        return graphics;
    }

    [Fact]
    public void Categories_KeepTheirOwnNames_WhereTheMetadataHasNoNameInTheCulture()
    {
        // Values are the display names; German has none here, so the category names come back
        // unchanged.
        Assert.Equal(["GHS", "Safety"], Load("de-DE").GetCategories("Monochrome").Values);
        Assert.Equal(["GHS", "Safety"], Load("de-DE").GetCategories("Color").Values);
    }

    [Fact]
    public void EachCategorysFiles_AreSymbolsTheAppHolds()
    {
        var graphics = Load("en-US");
        var files = graphics.GetCategories("Monochrome").Keys
            .SelectMany(c => graphics.GetSubCategories("Monochrome", c).Keys.SelectMany(s => graphics.GetFiles("Monochrome", c, s)))
            .ToList();

        // Thirteen files across every subcategory of every monochrome category, each resolvable as
        // an embedded resource under the SVG prefix.
        Assert.Equal(13, files.Count);
        Assert.All(files, f => Assert.NotNull(typeof(AppConstants).Assembly.GetManifestResourceStream($"{AppConstants.AssemblyName}.SVG.{f}")));
    }

    [Theory]
    [InlineData("HELMET", false, new[] { "SafetyHardHat.svg" })]
    [InlineData("fire", true, new[] { "GHSM02.svg", "SafetyFlammable.svg" })]
    [InlineData("zebra", true, new string[0])]
    [InlineData(" ", false, new string[0])]
    public void Search_FindsFilesByNameOrWord(string text, bool excludeColor, string[] found)
    {
        // excludeColor is negated, so a true row searches only monochrome symbols.
        var search = new BelneNor.ViewModels.SvgSearchViewModel(Load("en-US"), showColorGraphics: !excludeColor);
        using var completed = new ManualResetEventSlim();
        search.SearchCompleted += (_, _) => completed.Set();

        search.SearchTextChangedCommand.Execute(new Microsoft.Maui.Controls.TextChangedEventArgs("", text));

        // The search finishes asynchronously; SvgResults is read only after SearchCompleted fires,
        // or the test fails after 10 seconds.
        Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(found, search.SvgResults);
    }
}
