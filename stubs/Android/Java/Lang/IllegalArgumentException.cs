// Stand-in for Mono.Android's Java.Lang.IllegalArgumentException.
namespace Java.Lang
{
    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
        public IllegalArgumentException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
