// Stand-in for the Plugin.Firebase package (not served here), written from its callers.

using Task = Android.Gms.Tasks.Task;
using IOnCompleteListener = Android.Gms.Tasks.IOnCompleteListener;

namespace Plugin.Firebase.Core.Platforms.Android;

/// <summary>
/// Hands a completed task to a delegate.
/// </summary>
public class OnCompleteListener : Java.Lang.Object, IOnCompleteListener
{
    private readonly Action<Task> _onComplete;

    public OnCompleteListener(Action<Task> onComplete)
    {
        _onComplete = onComplete;
    }

    public void OnComplete(Task task) => _onComplete(task);
}
