// Stand-in for Mono.Android's Java.Lang.RuntimeException.
namespace Java.Lang
{
    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
