using CloudFileProvider.UI.Mobile.Services;
using CloudFileProvider.UI.Mobile.ViewModels;
using CloudFileProvider.UI.Mobile.Views;
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace BelneNor.Tests.CloudFileProviderUIMobile;

/// <summary>
/// A headless app with the file browser's services registered the way the app's MauiProgram does,
/// and one window whose page shows whatever a test puts in it.
/// </summary>
sealed class TestApp : Application
{
    public ContentPage Page { get; } = new();

    TestApp()
    {
        Resources["AppBackgroundColor"] = Colors.White;
    }

    protected override Window CreateWindow(IActivationState activationState) => new(Page);

    public static TestApp Start()
    {
        DispatcherProvider.SetCurrent(new TestDispatcher());

        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp(_ => new TestApp()).UseMauiCommunityToolkit();
        builder.Services.AddSingleton<SpinnerService>();
        builder.Services.AddTransientPopup<SpinnerView, SpinnerViewModel>();
        var mauiApp = builder.Build();

        var app = (TestApp)mauiApp.Services.GetRequiredService<IApplication>();
        app.Handler = new AppHandler(new MauiContext(mauiApp.Services));
        ((IApplication)app).CreateWindow(null);
        return app;
    }

    /// <summary>
    /// Stands where the platform's application handler would, so the app has its services.
    /// </summary>
    sealed class AppHandler(IMauiContext mauiContext) : IElementHandler
    {
        public IMauiContext MauiContext { get; private set; } = mauiContext;
        public IElement VirtualView { get; private set; }
        public object PlatformView => null;
        public void SetMauiContext(IMauiContext context) => MauiContext = context;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() { }
    }
}
