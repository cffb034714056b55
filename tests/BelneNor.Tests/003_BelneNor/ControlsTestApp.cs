/*
 * A headless MAUI application for control tests. Its constructor loads the colour dictionary
 * embedded as Resources.Colors.xaml and registers an empty style under each key in the table, plus
 * the localization converter. Start installs the inline dispatcher, builds the app through MauiApp
 * and creates its one window around Page.
 */
using BelneNor.Tests.CloudFileProviderUIMobile;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace BelneNor.Tests.App;

/// <summary>
/// A headless app with the app's colours (004's Colors.xaml) and a plain style under each style key
/// the app's views name, and one window whose page shows whatever a test puts in it.
/// </summary>
sealed class ControlsTestApp : Application
{
    /// <summary>
    /// Each key gets a Style for its target type, so the views' lookups by these names resolve to a
    /// style with no setters.
    /// </summary>
    static readonly (string Key, Type TargetType)[] _styles =
    {
        ("DarkImageButtonDefaultStyle", typeof(ImageButton)),
        ("DarkImageStyle", typeof(Image)),
        ("DefaultPickerStyle", typeof(Picker)),
        ("DarkModalOkButtonStyle", typeof(Button)),
        ("DarkModalCancelButtonStyle", typeof(Button)),
        ("BlackTextLabelFontSizeStyle", typeof(Label)),
        ("BlackTextValueFontSizeStyle", typeof(Label)),
        ("BlueTextValueFontSizeStyle", typeof(Label)),
        ("BlackTextHeaderFontSizeStyle", typeof(Label)),
        ("BlackTextTabFontSizeStyle", typeof(Label)),
        ("GrayTextLabelFontSizeStyle", typeof(Label)),
        ("WhiteTextValueFontSizeStyle", typeof(Label)),
        ("RedErrorTextLabelStyle", typeof(Label)),
        ("OrangeWarningTextLabelStyle", typeof(Label)),
        ("GalleryTitleTextFontSizeStyle", typeof(Label)),
        ("CategoryGalleryTitleTextFontSizeStyle", typeof(Label)),
        ("ThumbnailTextFontSizeStyle", typeof(Label)),
        ("PrinterSetupSubHeaderFontSizeStyle", typeof(Label)),
    };

    public ContentPage Page { get; } = new();

    ControlsTestApp()
    {
        // The stream is read by its manifest resource name from the test assembly.
        using (var stream = typeof(ControlsTestApp).Assembly.GetManifestResourceStream("Resources.Colors.xaml"))
        using (var reader = new StreamReader(stream))
        {
            // The colours go in as a merged dictionary, so lookups on Resources find them
            // alongside the styles added below.
            Resources.MergedDictionaries.Add(new ResourceDictionary().LoadFromXaml(reader.ReadToEnd()));
        }

        foreach (var (key, targetType) in _styles)
        {
            Resources[key] = new Style(targetType);
        }

        // Registered under the key LocalizeThis.
        Resources["LocalizeThis"] = new BelneNor.Converters.LocalizationConverter();
    }

    protected override Window CreateWindow(IActivationState activationState) => new(Page);

    public static ControlsTestApp Start()
    {
        // Installed before the build, so anything dispatched during the tests runs at once on the
        // calling thread.
        DispatcherProvider.SetCurrent(new TestDispatcher());

        var builder = MauiApp.CreateBuilder();
        // The factory's app is the instance fetched from the services below.
        builder.UseMauiApp(_ => new ControlsTestApp());
        var mauiApp = builder.Build();

        var app = (ControlsTestApp)mauiApp.Services.GetRequiredService<IApplication>();
        ((IApplication)app).CreateWindow(null);
        return app;
    }
}
