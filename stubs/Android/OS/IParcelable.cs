// Stand-in for Mono.Android's Android.OS.IParcelable.
namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }
}
