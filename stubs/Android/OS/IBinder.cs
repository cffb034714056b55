// Stand-in for Mono.Android's Android.OS.IBinder (here only a window token).
namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }
}
