/*
 * Builds the MAUI app: it enables code-page encodings, then chains extension methods that register
 * DI services, the community toolkit, Firebase, barcode reading, SkiaSharp, label-editor handlers
 * and Raygun before building. The handler mappings are appended globally to every Entry, Editor
 * and Label handler, and the helpers act only on the matching subclass. An EditorEx gets a key
 * listener that reports backspace in an empty field, and a StyledLabel bound to a FontListItem
 * gets a typeface loaded from an asset or file path with the bound bold and italic style.
 */
using CloudFileProvider.UI.Mobile.Services;
using CloudFileProvider.UI.Mobile.ViewModels;
using CloudFileProvider.UI.Mobile.Views;
using CommunityToolkit.Maui;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.Platforms.Android.Renderers;
using BelneNor.Services;
using BelneNor.ViewModels;
using Firebase;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Handlers;
using PE.LabelEditor.Mobile.Platforms.Android;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Renderers.Droid;
using Plugin.Firebase.Analytics;
using Plugin.Firebase.Core.Platforms.Android;
using Raygun4Maui;
using SkiaSharp.Views.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CymeNia.Logging;
using System.Text;
using Path = System.IO.Path;
using MauiApp = Microsoft.Maui.Hosting.MauiApp;

namespace BelneNor.Full
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            // Registering CodePagesEncodingProvider makes code-page encodings beyond the .NET
            // defaults available through Encoding.GetEncoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var builder = MauiApp.CreateBuilder();

            builder
                .UseMauiApp<App>()
                .RegisterAppServices()
                .UseMauiCompatibility()
                .UseMauiCommunityToolkit()
                .RegisterFirebase()
                .UseBarcodeReader()
                .UseSkiaSharp()
                .RegisterCustomRenderers()
                .AddRaygun(options => options.RaygunSettings.ApiKey = CloudAppConstants.RayGunApiKey)
                ;

            return builder.Build();
        }

        private static MauiAppBuilder RegisterCustomRenderers(this MauiAppBuilder builder)
        {
            // These mappings run for every control of the base type; the as casts give null for
            // plain controls, and each helper then returns without doing anything.
            EntryHandler.Mapper.AppendToMapping("EntryEx", (handler, view) => RegisterEntryExHandler(view as EntryEx, handler));
            EditorHandler.Mapper.AppendToMapping("EditorEx", (handler, view) => RegisterEditorExHandler(view as EditorEx, handler));
            LabelHandler.Mapper.AppendToMapping("StyledLabel", (handler, view) =>
                RegisterStyledLabelHandler(view as StyledLabel, handler));
            
            builder.ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<RectangleShape, RectangleViewHandler>();
                handlers.AddHandler<RichTextShape, RichTextViewHandler>();
                handlers.AddHandler<BarcodeShape, BarcodeViewHandler>();
                handlers.AddHandler<PolyPolyLineShape, PolyPolyLineViewHandler>();
                handlers.AddHandler<LineShape, LineViewHandler>();
                handlers.AddHandler<ImageShape, ImageViewHandler>();
                handlers.AddHandler<DashingFrame, DashingFrameViewHandler>();
                handlers.AddHandler<PE.LabelEditor.Mobile.Label, LabelViewHandler>();
                handlers.AddHandler<StackedTextShape, StackedTextHandler>();
                handlers.AddHandler(typeof(EditorControl), typeof(EditorControlViewRenderer));
            });

            return builder;
        }

        private static void RegisterEntryExHandler(
            EntryEx entryEx,
            IEntryHandler handler)
        {
            if (entryEx == null || handler == null)
                return;
        }

        private static void RegisterEditorExHandler(
            EditorEx editorEx,
            IEditorHandler handler)
        {
            if (editorEx == null || handler == null)
                return;
            editorEx.Unfocus();

            var nativeEditor = handler.PlatformView;
            var editText = nativeEditor as global::Android.Widget.EditText;
            if (editText != null)
            {
                editText.KeyPress += (sender, e) =>
                {
                    // Only a key-down of Delete is examined; every other key leaves Handled false
                    // so the EditText processes it normally.
                    if (e.Event.Action == global::Android.Views.KeyEventActions.Down && e.KeyCode == global::Android.Views.Keycode.Del)
                    {
                        // Backspace in an empty field is reported to the EditorEx and consumed;
                        // with text present the EditText deletes a character as usual.
                        if (string.IsNullOrEmpty(editText.Text) && editText.Text.Length == 0)
                        {
                            editorEx.OnBackspacePressed();
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = false;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                    }
                };
            }
        }

        private static void RegisterStyledLabelHandler(
            StyledLabel styledLabel,
            ILabelHandler handler)
        {
            if (styledLabel == null || handler == null)
                return;

            // Only labels bound to a FontListItem with a non-empty FontName get a custom typeface.
            if (styledLabel.BindingContext is not FontListItem binding)
                return;

            const string defaultFont = "Arial Unicode MS";

            var fontName = binding.FontName;
            if (string.IsNullOrEmpty(fontName))
                return;

            // A bare file name such as "Foo.ttf" has no directory and is loaded from the app's
            // Fonts assets, while a name with a directory is loaded directly from that file.
            var fontDirectory = Path.GetDirectoryName(fontName);

            try
            {
                Typeface customFont = string.IsNullOrEmpty(fontDirectory)
                    ? Typeface.CreateFromAsset(Platform.AppContext.Assets, Path.Combine("Fonts", Path.GetFileName(fontName)))
                    : Typeface.CreateFromFile(fontName);

                // Falls back to the bundled default font when the first attempt yields null.
                if (customFont == null)
                    customFont = Typeface.CreateFromAsset(Platform.AppContext.Assets, Path.Combine("Fonts", defaultFont));

                ((global::Android.Widget.TextView)handler.PlatformView).Typeface = customFont;

                var newStyle = TypefaceStyle.Normal;
                // Bold and Italic together give BoldItalic; Bold or Italic alone match only when
                // exactly that flag is set, and any other value leaves Normal.
                if (binding.FontAttributes.HasFlag(Microsoft.Maui.Controls.FontAttributes.Bold) && binding.FontAttributes.HasFlag(Microsoft.Maui.Controls.FontAttributes.Italic))
                    newStyle = TypefaceStyle.BoldItalic;
                else if (binding.FontAttributes == Microsoft.Maui.Controls.FontAttributes.Bold)
                    newStyle = TypefaceStyle.Bold;
                else if (binding.FontAttributes == Microsoft.Maui.Controls.FontAttributes.Italic)
                    newStyle = TypefaceStyle.Italic;

                // A styled variant is derived only when the loaded typeface's style differs, and
                // the result is then applied to the view again.
                if (customFont != null && customFont.Style != newStyle)
                    customFont = Typeface.Create(customFont, newStyle);

                ((global::Android.Widget.TextView)handler.PlatformView).Typeface = customFont;
            }
            catch (Exception e)
            {
                // A failed font load is logged and the label keeps its current typeface.
                ProxyLogger.Instance.Error(typeof(MauiProgram), e, "Error creating Type face in Android handler.");
            }
        }

        private static MauiAppBuilder RegisterFirebase(this MauiAppBuilder builder)
        {
            builder.ConfigureLifecycleEvents(events => {
                // Firebase and its analytics are initialized in each Android activity's OnCreate,
                // while the statements after this run when this configuration delegate runs, not
                // per activity.
                events.AddAndroid(android => android.OnCreate((activity, _) =>
                {
                    CrossFirebase.Initialize(activity);
                    FirebaseAnalyticsImplementation.Initialize(activity);
                }));

                FirebaseDefaultValues.FirebaseApp = FirebaseApp.Instance;

                var remoteConfig = Firebase.RemoteConfig.FirebaseRemoteConfig.GetInstance(FirebaseDefaultValues.FirebaseApp);
                var configSettings = new Firebase.RemoteConfig.FirebaseRemoteConfigSettings.Builder()
                    .SetMinimumFetchIntervalInSeconds(1)
                    .Build();

                // The returned task is not awaited, so the settings apply asynchronously.
                remoteConfig.SetConfigSettingsAsync(configSettings);

                // App.OnResume calls this helper again, so carousel data is refreshed on each
                // resume as well.
                CarouselHelper.FetchAndActivateCarouselInfo();
            });
            

            return builder;
        }

        private static MauiAppBuilder RegisterAppServices(this MauiAppBuilder builder)
        {
            // UseMauiApp<App> resolves App from this container, so this singleton is the
            // SpinnerService its constructor receives.
            builder.Services.AddSingleton<SpinnerService>();
            builder.Services.AddSingleton<LocalizationService>();
            // Each popup view is paired with its view model and registered as transient, so a new
            // pair is created per request.
            builder.Services.AddTransientPopup<PopupMessageView, PopupMessageViewModel>();
            builder.Services.AddTransientPopup<SpinnerView, SpinnerViewModel>();
            builder.Services.AddSingleton<CrashConfigurationService>();

            return builder;
        }
    }
}
