/*
 * Checks App.xaml against the resource keys the app uses by loading only the application's
 * resources, not the rest of its startup. LoadApp sets a test dispatcher and registers
 * NamedFontSizes if no font size service exists. It then creates App uninitialized, runs the base
 * Application constructor, and calls InitializeComponent. The first test checks that every listed
 * key exists and holds the right kind of value, and that each style's TargetType fits every
 * element listed for it. The second builds a view that uses shared styles and checks that its
 * labels take the app's colours.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using BelneNor.Controls;
using BelneNor.Converters;
using BelneNor.Templates;
using BelneNor.Tests.App;
using BelneNor.Tests.CloudFileProviderUIMobile;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Xunit;

namespace BelneNor.Tests.Full;

[Collection("MAUI application")]
public class AppResourcesTests
{
    // The keys the app's pages, views and code take from the application's resources.
    static readonly string[] _colors =
    {
        "AccentColor", "AppBackgroundColor", "AppBarColor", "BlackTextColor", "BlueHighlightColor",
        "BorderedButtonUnAccentColor", "BottomBarBackgroundColor", "BottomSheetHeaderColor", "BreakerBoxDarkColor",
        "DarkButtonHighlightColor", "DarkGrayTextColor", "DimButtonUnselectedColor", "ELMLiteAppBarColor",
        "ELMLiteBlackTextColor", "ELMLiteEditorBackgroundColor", "EditorBackgroundColor", "ErrorTextColor",
        "FirstTimeVoiceBoxBackGroundColor", "LightGray54PercentOpacityTextColor", "LightGrayTextColor",
        "LinesDividersColor", "MicrophoneBackgroundColor", "MicrophoneLightBackgroundColor", "NewPrinterFooterColor",
        "NewPrinterSidebarColor", "ObjectPropertiesViewBorderColor", "PrinterSetupBackgroundColor", "PrintersViewColor",
        "PromptItemBackgroundColor", "SettingsBottomTabColor", "SetupPageItemControlBackgroundColor",
        "TabHighlightColor", "ThumbnailHighlightColor", "WarningTextColor", "WhiteTextColor",
    };

    // Each style key with every element type the app puts it on.
    static readonly (Type Element, string[] Keys)[] _styles =
    {
        (typeof(Label), new[]
        {
            "BlackInputPreviewTextStyle", "BlackTextBaseStyle", "BlackTextDetailFontSizeStyle",
            "BlackTextHeaderDescriptionFontSizeStyle", "BlackTextHeaderFontSize24Style", "BlackTextHeaderFontSizeStyle",
            "BlackTextLabelFontSizeStyle", "BlackTextLabelFontSizeStyleTablet", "BlackTextTabFontSizeStyle",
            "BlackTextValueFontSizeStyle", "BlueInputPreviewTextStyle", "BlueTextValueFontSizeStyle",
            "CategoryGalleryTitleTextFontSizeStyle", "DarkModalOkLabelStyle", "DefaultPopupViewSubTitle",
            "DefaultPopupViewTitle", "DimTextLabelStyle", "GalleryTitleTextFontSizeStyle", "GrayTextLabelFontSizeStyle",
            "LightGrayStatusMessageTextStyle", "OrangeWarningTextLabelStyle", "PrinterSetupHeaderFontSizeStyle",
            "PrinterSetupSubHeaderFontSizeStyle", "RedErrorTextLabelStyle", "ThumbnailTextFontSizeStyle",
            "WhiteTextBaseStyle", "WhiteTextHeaderFontSize24Style", "WhiteTextHeaderFontSizeStyle",
            "WhiteTextLabelFontSizeBoldStyle", "WhiteTextLabelFontSizeStyle", "WhiteTextLargeFontSizeStyle",
            "WhiteTextValueFontSizeStyle",
        }),
        (typeof(StyledLabel), new[] { "BlackTextLabelFontSizeStyle" }),
        (typeof(PathFolderLabel), new[] { "WhiteTextValueFontSizeStyle" }),
        (typeof(Button), new[]
        {
            "BlueButtonStyle", "DarkButtonDefaultStyle", "DarkModalCancelButtonStyle", "DarkModalOkButtonStyle",
            "LightBorderedButtonStyle", "LightButtonDefaultStyle", "LightButtonDefaultWithDisabledStyle",
            "PopUpPrimaryButtonStyle", "PrimaryBlueButtonStyle", "TextOnlyButton",
        }),
        (typeof(ImageButton), new[] { "DarkImageButtonDefaultStyle", "LightButtonDefaultStyle", "LightImageButtonDefaultStyle" }),
        (typeof(Image), new[] { "DarkImageStyle" }),
        (typeof(Entry), new[] { "InputPreviewEntryStyle", "ModalEntryStyle" }),
        (typeof(EntryEx), new[] { "ModalEntryStyle" }),
        (typeof(EditorEx), new[] { "InputPreviewEditorExStyle" }),
        (typeof(Picker), new[] { "DefaultPickerStyle" }),
        (typeof(BoxView), new[] { "BoxViewDarkBackgroundViewStyle", "BoxViewTransparentBackgroundViewStyle" }),
    };

    /// <summary>
    /// Loads App.xaml the way App's constructor does (its InitializeComponent); the rest of the constructor, which
    /// wires the app's services, does not run.
    /// </summary>
    internal static Application LoadApp()
    {
        // Gives the XAML load a current dispatcher even though no platform is running.
        DispatcherProvider.SetCurrent(new TestDispatcher());
        // The dependency service is process-wide, so only the first call registers. Later loads
        // find that registration and skip this step.
        if (DependencyService.Get<IFontNamedSizeService>() == null)
        {
            DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedFontSizes());
        }
        // GetUninitializedObject skips App's own constructor, so the services it wires are never
        // set up.
        var app = (Application)RuntimeHelpers.GetUninitializedObject(typeof(BelneNor.Full.App));
        // Runs Application's parameterless constructor on the uninitialized object, so the base
        // class is set up even though App's constructor is skipped.
        typeof(Application).GetConstructor(Type.EmptyTypes)!.Invoke(app, null);
        // InitializeComponent is non-public, so it is reached by reflection; it is what loads
        // App.xaml into the app's resources.
        typeof(BelneNor.Full.App).GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(app, null);
        return app;
    }

    [Fact]
    public void AppXaml_HoldsEveryResourceTheAppNames_OfTheKindItsUsersNeed()
    {
        var resources = LoadApp().Resources;

        // Keys listed under several element types, such as ModalEntryStyle or
        // LightButtonDefaultStyle, are checked once because of Distinct. Collecting every absent
        // key means a failure names all of them at once.
        var missing = _colors.Concat(_styles.SelectMany(s => s.Keys)).Concat(new[] { "InverseBoolConverter", "LocalizeThis" })
            .Distinct().Where(key => !resources.TryGetValue(key, out _)).ToList();
        Assert.Empty(missing);

        // Presence alone is not enough: each colour key must hold a Color, and the two converter
        // keys their exact converter types.
        Assert.All(_colors, key => Assert.IsType<Color>(resources[key]));
        Assert.IsType<InverseBoolConverter>(resources["InverseBoolConverter"]);
        Assert.IsType<LocalizationConverter>(resources["LocalizeThis"]);
        foreach (var (element, keys) in _styles)
        {
            // IsAssignableFrom lets a style aimed at a base type fit a derived element.
            // LightButtonDefaultStyle is listed for both Button and ImageButton, so its TargetType
            // must be a type that both of them derive from.
            Assert.All(keys, key => Assert.True(Assert.IsType<Style>(resources[key]).TargetType.IsAssignableFrom(element),
                $"{key} does not fit {element.Name}"));
        }
    }

    [Fact]
    public void AViewNamingTheSharedStyles_LoadsUnderTheApp_AndTakesTheirColours()
    {
        // Loading the app first makes its resources the ones the view's style lookups resolve
        // against.
        var resources = LoadApp().Resources;

        // Title, ErrorText and WarningText get distinct texts so each label can be picked out by
        // its text.
        var row = new SettingsViewBase { Title = "Title", ErrorText = "Error", WarningText = "Warning" };

        var labels = row.Descendants().OfType<Label>().ToList();
        // Single fails if the text is found in no label or in more than one.
        Assert.Equal(resources["BlackTextColor"], labels.Single(l => l.Text == "Title").TextColor);
        Assert.Equal(resources["ErrorTextColor"], labels.Single(l => l.Text == "Error").TextColor);
        Assert.Equal(resources["WarningTextColor"], labels.Single(l => l.Text == "Warning").TextColor);
    }

    /// <summary>
    /// Stands where MAUI's Android build registers its named font sizes (FontSize="Large"), which the net10.0 build lacks.
    /// </summary>
    sealed class NamedFontSizes : IFontNamedSizeService
    {
        /// <summary>
        /// NamedSize.Large gives 22 and every other named size gives 14; the element type and
        /// useOldSizes are ignored.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : 14;
    }
}
