// Stand-in for Mono.Android's Java.Lang.Throwable: the base of the Java exceptions, a .NET exception here.
namespace Java.Lang
{
    public class Throwable : System.Exception, Android.Runtime.IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception innerException) : base(message, innerException) { }

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose() { }
    }
}
