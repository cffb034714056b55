// Stand-in for Mono.Android's Java.Lang.NullPointerException.
namespace Java.Lang
{
    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message) : base(message) { }
        public NullPointerException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
