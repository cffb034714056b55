// Stand-in for Mono.Android's Java.Lang.NoSuchMethodError.
namespace Java.Lang
{
    public class NoSuchMethodError : Error
    {
        public NoSuchMethodError() { }
        public NoSuchMethodError(string message) : base(message) { }
        public NoSuchMethodError(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
