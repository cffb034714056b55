// Stand-in for Mono.Android's Java.Lang.NoSuchMethodException.
namespace Java.Lang
{
    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException() { }
        public NoSuchMethodException(string message) : base(message) { }
        public NoSuchMethodException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
