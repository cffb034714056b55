// Stand-in for Mono.Android's Java.Lang.IRunnable.
namespace Java.Lang
{
    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }
}
