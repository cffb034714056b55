// Stand-in for Mono.Android's Java.Lang.Exception.
namespace Java.Lang
{
    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
