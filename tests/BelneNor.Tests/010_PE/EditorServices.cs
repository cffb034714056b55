using BelneNor.Tests.LabelPartsDb;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using PE.Fonts;
using PE.LabelEditor.Renderers.Droid;
using PE.Renderers;
using SharedCommonUtilities;
using SimpleInjector;

namespace BelneNor.Tests.LabelEditor;

/// <summary>
/// The services the editor resolves, registered as the app's Android start-up does (its own
/// Android drawing over the Android stand-in), with a phone-like screen.
/// </summary>
internal static class EditorServices
{
    public static void Register()
    {
        var container = new Container();
        container.Options.EnableAutoVerification = false;
        container.RegisterInstance<IDevice>(new TestDevice());
        container.Register<IDrawingContextFactory, DroidDrawingContextFactory>();
        // Text is measured by the renderers' test formatter: the formatter factory is resolved once
        // for the whole process and the other renderer tests measure with it.
        container.Register<ITextFormatterFactory, BelneNor.Tests.Renderers.SkiaTextFormatterFactory>(Lifestyle.Singleton);
        container.Register<ICommonBarcodeRenderer, PE.BarcodeLibrary.Phase2Renderers.CommonBarcodeRenderer>();
        container.RegisterInstance<PartsDatabase>(PartsFixture.Load());
        container.RegisterInstance<IFontServices>(new TestFontServices());
        DI.Init(container);
    }

    private sealed class TestDevice : IDevice, IDisplay
    {
        public IDisplay Display => this;
        public double Xdpi => 320;
        public double Ydpi => 320;
        public double Scale => 2;
        public double Height => 1920;
        public double Width => 1080;
        public double WidthRequestInInches(double inches) => inches * (Xdpi / Scale);
        public bool IsPortraitOrientation => true;
        public bool IsDroid() => true;
        public bool IsiOS() => false;
    }

    /// <summary>
    /// Every font is the device's default typeface (the app's font service reads the phone's font
    /// files).
    /// </summary>
    private sealed class TestFontServices : IFontServices
    {
        public FontFile DefaultFont { get; } = new FontFile { FontFamily = "Arial", FullFontName = "Arial" };
        public object LoadTypeface(FontFile fontFile) => global::Android.Graphics.Typeface.Default;
        public Task HydrateFontFileFromPath(FontFile fontFile) => Task.CompletedTask;
        public FontFile GetSubstituteFont(FontFile fontFile) => null;
        public List<FontFile> LoadSystemFonts() => new() { DefaultFont };
    }
}
