// Stand-in for Mono.Android's Java.Lang.SecurityException.
namespace Java.Lang
{
    public class SecurityException : RuntimeException
    {
        public SecurityException() { }
        public SecurityException(string message) : base(message) { }
        public SecurityException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
