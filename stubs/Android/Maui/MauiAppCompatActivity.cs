// Stand-in for MAUI's Android-only Microsoft.Maui.MauiAppCompatActivity: on OnCreate it runs the app's Android
// OnCreate lifecycle events and creates the app's window (MauiWindow), as MAUI does on a phone; the activity's
// lifecycle drives the window's (created, activated, deactivated, stopped, resumed, destroying), and the back button goes
// to the window first.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        /// <summary>Stand-in only: the MAUI window this activity shows.</summary>
        public IWindow MauiWindow { get; private set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Microsoft.Maui.ApplicationModel.AndroidPlatform.SetCurrentActivity(this);
            var platformApp = IPlatformApplication.Current ?? throw new InvalidOperationException("The MauiApplication has not been created.");
            Invoke<AndroidLifecycle.OnCreate>(platformApp.Services, nameof(AndroidLifecycle.OnCreate), d => d(this, savedInstanceState));
            var context = new MauiContext(platformApp.Services);
            MauiWindow = platformApp.Application.CreateWindow(savedInstanceState is null ? new ActivationState(context) : new ActivationState(context, new PersistedState()));
            MauiWindow.Created();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            MauiWindow?.Resumed();
        }

        protected override void OnStop()
        {
            base.OnStop();
            MauiWindow?.Stopped();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MauiWindow?.Destroying();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Microsoft.Maui.ApplicationModel.AndroidPlatform.SetCurrentActivity(this);
            if (IPlatformApplication.Current is { } app)
                Invoke<AndroidLifecycle.OnResume>(app.Services, nameof(AndroidLifecycle.OnResume), d => d(this));
            MauiWindow?.Activated();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (IPlatformApplication.Current is { } app)
                Invoke<AndroidLifecycle.OnPause>(app.Services, nameof(AndroidLifecycle.OnPause), d => d(this));
            MauiWindow?.Deactivated();
        }

        /// <summary>The device's back button: the window's pages handle it as MAUI does (the top modal, navigation, the
        /// page's OnBackButtonPressed); what they leave goes to the activity, which then finishes.</summary>
        public override void OnBackPressed()
        {
            if (MauiWindow?.BackButtonClicked() != true)
                base.OnBackPressed();
        }

        static void Invoke<TDelegate>(IServiceProvider services, string name, Action<TDelegate> call) where TDelegate : Delegate
        {
            var lifecycle = services.GetService<ILifecycleEventService>();
            if (lifecycle == null)
                return;
            foreach (var d in lifecycle.GetEventDelegates<TDelegate>(name))
                call(d);
        }
    }
}
