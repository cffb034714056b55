// Stand-in for Mono.Android's Android.OS.Binder.
namespace Android.OS
{
    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
