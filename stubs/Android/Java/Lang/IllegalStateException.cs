// Stand-in for Mono.Android's Java.Lang.IllegalStateException.
namespace Java.Lang
{
    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
        public IllegalStateException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
