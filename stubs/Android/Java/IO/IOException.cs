// Stand-in for Mono.Android's Java.IO.IOException.
namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
