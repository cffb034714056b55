// Stand-in for Mono.Android's Android.Database.CursorIndexOutOfBoundsException.
namespace Android.Database
{
    public class CursorIndexOutOfBoundsException : Java.Lang.RuntimeException
    {
        public CursorIndexOutOfBoundsException(string message) : base(message) { }
    }
}
