/*
 * Checks two helpers directly: CultureHelper.GetName must give a language's own name whatever the
 * case of the culture key, and UnprintableStringConverter must show a tab as a word and read it
 * back.
 */
using BelneNor.Converters;
using BelneNor.Helpers;
using Xunit;

namespace BelneNor.Tests.App;

public class HelperRulesTests
{
    [Theory]
    [InlineData("en-US", "English")]
    [InlineData("DE-de", "Deutsch")]
    [InlineData("zh-cn", "中文(简体)")]
    [InlineData("es-ES", "Español")] // not listed: the native name of "es", first letter made upper case
    public void CultureHelper_GetName_GivesTheLanguagesOwnName(string key, string name)
    {
        Assert.Equal(name, CultureHelper.GetName(key));
    }

    [Theory]
    [InlineData("\t", "Tab")]
    [InlineData(";", ";")]
    [InlineData(null, "")]
    public void UnprintableStringConverter_ShowsATabByName_AndReadsTheNameBack(string value, string shown)
    {
        var converter = new UnprintableStringConverter();

        Assert.Equal(shown, converter.Convert(value, typeof(string), null, null));
        // The shown text is upper-cased before reading back, so reading back must ignore case;
        // null is shown as an empty string and read back as one.
        Assert.Equal(value ?? "", converter.ConvertBack(shown.ToUpperInvariant(), typeof(string), null, null));
    }
}
