// Stand-in for Mono.Android's Android.Runtime.IJavaObject.
namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }
}
