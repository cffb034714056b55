// Stand-in for MAUI's Android-only Microsoft.Maui.MauiApplication: the Android Application that builds the MauiApp
// when the host creates it (OnCreate) and is then IPlatformApplication.Current; the app's Application gets a handler
// whose platform view is this Android Application and whose MauiContext holds the app's services, as on a phone.
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership)
        {
            Microsoft.Maui.ApplicationModel.AndroidEssentials.Install();
        }

        protected abstract Microsoft.Maui.Hosting.MauiApp CreateMauiApp();

        public IServiceProvider Services { get; protected set; }

        public IApplication Application { get; protected set; }

        public static MauiApplication Current => IPlatformApplication.Current as MauiApplication;

        public override void OnCreate()
        {
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            Application.Handler = new MauiApplicationHandler(this, new MauiContext(Services));
            base.OnCreate();
        }

        sealed class MauiApplicationHandler(Android.App.Application platformApplication, IMauiContext mauiContext) : IElementHandler
        {
            public IMauiContext MauiContext { get; private set; } = mauiContext;
            public IElement VirtualView { get; private set; }
            public object PlatformView => platformApplication;
            public void SetMauiContext(IMauiContext context) => MauiContext = context;
            public void SetVirtualView(IElement view) => VirtualView = view;
            public void UpdateValue(string property) { }
            public void Invoke(string command, object args = null) { }
            public void DisconnectHandler() => VirtualView = null;
        }
    }
}
