/*
 * Runs an action on the MAUI main thread and returns a task that completes when the action
 * finishes, or faults with its exception.
 */
using Microsoft.Maui.ApplicationModel;

namespace BelneNor.Helpers;

public static class DeviceHelper
{
    public static Task RunOnMainThreadAsync(Action action)
    {
        var tcs = new TaskCompletionSource<object?>();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                action();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                // Exceptions go into the task rather than escaping on the main thread.
                tcs.SetException(ex);
            }
        });

        return tcs.Task;
    }
}
