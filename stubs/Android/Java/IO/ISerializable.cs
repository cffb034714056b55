// Stand-in for Mono.Android's Java.IO.ISerializable.
namespace Java.IO
{
    public interface ISerializable : Android.Runtime.IJavaObject
    {
    }
}
