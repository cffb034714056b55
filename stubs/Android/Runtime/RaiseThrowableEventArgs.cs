// Stand-in for Mono.Android's Android.Runtime.RaiseThrowableEventArgs.
namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception)
        {
            Exception = exception;
        }

        public System.Exception Exception { get; }
        public bool Handled { get; set; }
    }
}
