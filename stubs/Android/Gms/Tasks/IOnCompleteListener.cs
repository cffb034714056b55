// Stand-in for Google Play services' Android.Gms.Tasks.IOnCompleteListener.
namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }
}
