// Stand-in for Mono.Android's Java.Lang.Error.
namespace Java.Lang
{
    public class Error : Throwable
    {
        public Error() { }
        public Error(string message) : base(message) { }
        public Error(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
