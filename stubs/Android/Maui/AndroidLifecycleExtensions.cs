// Stand-in for MAUI's Android-only lifecycle registration: events.AddAndroid(android => android.OnCreate(...)).
namespace Microsoft.Maui.LifecycleEvents
{
    public static class AndroidLifecycleExtensions
    {
        sealed class AndroidLifecycleBuilder : IAndroidLifecycleBuilder
        {
            readonly ILifecycleBuilder _builder;

            public AndroidLifecycleBuilder(ILifecycleBuilder builder) { _builder = builder; }

            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => _builder.AddEvent(eventName, action);
        }

        public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
        {
            configureDelegate?.Invoke(new AndroidLifecycleBuilder(builder));
            return builder;
        }

        public static IAndroidLifecycleBuilder OnCreate(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnCreate del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnCreate), del);
            return lifecycle;
        }

        public static IAndroidLifecycleBuilder OnResume(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnResume del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnResume), del);
            return lifecycle;
        }

        public static IAndroidLifecycleBuilder OnPause(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnPause del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnPause), del);
            return lifecycle;
        }
    }
}
