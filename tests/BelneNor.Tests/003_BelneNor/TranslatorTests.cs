/*
 * Checks that Localize looks up resource keys, that the two preset category texts exist and
 * differ, and that SetLanguage changes the UI culture and the localization manager and raises
 * LanguageChangedEvent once.
 */
using System.Globalization;
using BelneNor.ExtensionMethods;
using BelneNor.Resources.Translations;
using Xunit;

namespace BelneNor.Tests.App;

public class TranslatorTests
{
    [Fact]
    public void Localize_GivesTheTextOfAKey_AndAKeyWithoutTextStandsForItself()
    {
        Assert.Equal("Custom Presets", "Preset_CustomPresets".Localize());
        // Under de-DE the same English text is expected.
        Assert.Equal("Custom Presets", "Preset_CustomPresets".Localize("de-DE"));
        // A key with no text comes back unchanged.
        Assert.Equal("LabelSetupPage_NoSuchText", "LabelSetupPage_NoSuchText".Localize());
    }

    [Fact]
    public void PresetCategoryIds_AreTheResourceTexts_AndDiffer()
    {
        // Common.GetSelectedAppPresets compares the saved category with these; were they missing, a
        // missing saved category would count as "custom presets".
        Assert.Equal("All", AppResource.Preset_All);
        Assert.NotEqual(AppResource.Preset_All, AppResource.Preset_CustomPresets);
        Assert.NotNull(AppResource.Preset_CustomPresets);
    }

    [Fact]
    public void SetLanguage_SwitchesTheUiCulture_AndTellsTheListeners()
    {
        // Both cultures are saved so the finally block can restore them, whichever ones
        // SetLanguage changed, and other tests keep their culture.
        var culture = CultureInfo.CurrentUICulture;
        var defaultCulture = CultureInfo.DefaultThreadCurrentUICulture;
        var told = 0;
        EventHandler handler = (_, _) => told++;
        Translator.LanguageChangedEvent += handler;
        try
        {
            Translator.SetLanguage("fr-FR");

            // Exactly one notification is expected per SetLanguage call.
            Assert.Equal(1, told);
            Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
            Assert.Equal("fr-FR", LocalizationResourceManager.Maui.LocalizationResourceManager.Current.CurrentCulture.Name);
            Assert.Equal("OK", "OK".Localize());
        }
        finally
        {
            // Unsubscribes so the counting handler does not stay attached to the static event.
            Translator.LanguageChangedEvent -= handler;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = defaultCulture;
        }
    }
}
