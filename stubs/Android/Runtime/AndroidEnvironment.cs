// Stand-in for Mono.Android's Android.Runtime.AndroidEnvironment: the host raises UnhandledExceptionRaiser for
// exceptions that escape a looper's callbacks.
namespace Android.Runtime
{
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(System.Exception exception)
        {
            var handler = UnhandledExceptionRaiser;
            if (handler == null)
                return false;
            var args = new RaiseThrowableEventArgs(exception);
            handler(null, args);
            return args.Handled;
        }
    }
}
