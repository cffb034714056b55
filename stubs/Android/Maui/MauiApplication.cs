// Stand-in for MAUI's Android-only Microsoft.Maui.MauiApplication: the Android Application that builds the MauiApp
// when the host creates it (OnCreate) and is then IPlatformApplication.Current.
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
            base.OnCreate();
        }
    }
}
