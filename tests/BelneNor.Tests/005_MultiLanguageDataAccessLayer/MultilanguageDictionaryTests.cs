/*
 * Tests the multilanguage lookups. MultilanguageDictionary maps a value to the entry at the same
 * list position in another language, while IndexedMultilanguageDictionary matches entries by key
 * rather than by text. ImageTitleAccessLayer gives null for an image that has no title.
 */
using MultiLanguageDataAccessLayer;
using Xunit;

namespace BelneNor.Tests.MultiLanguage;

public class MultilanguageDictionaryTests
{
    /// <summary>
    /// A fresh dictionary is built per case. French has only one entry, so position 1 (Warning,
    /// Achtung) has no French match.
    /// </summary>
    private static MultilanguageDictionary<string> SignalWords() => new(new Dictionary<string, IEnumerable<string>>
    {
        ["English"] = new[] { "Danger", "Warning" },
        ["German"] = new[] { "Gefahr", "Achtung" },
        ["French"] = new[] { "Danger" },
    });

    /// <summary>
    /// Traced example: Achtung is position 1 in German, so English gives Warning. An unknown
    /// language, a null language, or a value found in no list all return false with null.
    /// </summary>
    [Theory]
    [InlineData("Warning", "German", true, "Achtung")]
    [InlineData("Achtung", "English", true, "Warning")]
    [InlineData("Danger", "French", true, "Danger")]
    [InlineData("Warning", "French", false, null)]
    [InlineData("Warning", "Italian", false, null)]
    [InlineData("Warning", null, false, null)]
    [InlineData("Caution", "German", false, null)]
    public void TryLocalize_TakesTheValueAtTheSamePositionInTheTargetLanguage(string value, string language, bool found, string expected)
    {
        Assert.Equal(found, SignalWords().TryLocalize(value, language, out var localized));
        Assert.Equal(expected, localized);
    }

    [Theory]
    [InlineData("H300", "German", true, "Lebensgefahr bei Verschlucken.")]
    [InlineData("H300", "French", false, null)]
    [InlineData("H999", "German", false, null)]
    public void IndexedTryLocalize_MatchesByIndexNotByText(string index, string language, bool found, string expected)
    {
        // German lists H301 before H300, so matching by position would give the wrong text;
        // matching by key still finds the H300 statement.
        var statements = new IndexedMultilanguageDictionary(new Dictionary<string, IEnumerable<KeyValuePair<string, string>>>
        {
            ["English"] = new[] { new KeyValuePair<string, string>("H300", "Fatal if swallowed."), new KeyValuePair<string, string>("H301", "Toxic if swallowed.") },
            ["German"] = new[] { new KeyValuePair<string, string>("H301", "Giftig bei Verschlucken."), new KeyValuePair<string, string>("H300", "Lebensgefahr bei Verschlucken.") },
            ["French"] = new[] { new KeyValuePair<string, string>("H301", "Toxique en cas d'ingestion.") },
        });

        // The pair's text, "any text", plays no part; only the key is matched. When nothing is
        // found, localized is the default pair, so its Value is null.
        Assert.Equal(found, statements.TryLocalize(new KeyValuePair<string, string>(index, "any text"), language, out var localized));
        Assert.Equal(expected, localized.Value);
    }

    [Fact]
    public void GetTitleForImage_ImageWithoutTitle_GivesNull()
    {
        Assert.Null(ImageTitleAccessLayer.GetTitleForImage("GHS06", TitleLocalization.English));
    }
}
