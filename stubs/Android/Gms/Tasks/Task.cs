// Stand-in for Google Play services' Android.Gms.Tasks.Task: work that completes later and tells its
// listeners on the main thread.
namespace Android.Gms.Tasks
{
    public abstract class Task : Java.Lang.Object
    {
        public abstract Task AddOnCompleteListener(IOnCompleteListener listener);
    }
}
