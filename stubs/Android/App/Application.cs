// Stand-in for Mono.Android's Android.App.Application: the app's context. The host creates the app's own
// Application (MainApplication); until it does, Application.Context is a plain one.
namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        static Application s_current;

        public Application()
        {
            s_current ??= this;
        }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            s_current = this;
        }

        public static Android.Content.Context Context => s_current ??= new Application();

        public override Android.Content.Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }
}
