// Stand-in for Mono.Android's Android.Content.ContextWrapper.
namespace Android.Content
{
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context baseContext)
        {
            // Calls are not forwarded to this base context.
            BaseContext = baseContext;
        }

        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context BaseContext { get; }
    }
}
