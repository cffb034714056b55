// Stand-in for the AsyncAwaitBestPractices package (not served here), written from its callers.

namespace AsyncAwaitBestPractices;

/// <summary>
/// Starts a task without awaiting it at the call site. The task is still awaited, in the
/// background, and an exception it throws goes to <c>onException</c>; with no handler it is
/// rethrown there, as an unhandled exception.
/// </summary>
public static class SafeFireAndForgetExtensions
{
    public static void SafeFireAndForget(this Task task, Action<Exception>? onException = null, bool continueOnCapturedContext = false)
        => HandleSafeFireAndForget(task, continueOnCapturedContext, onException);

    private static async void HandleSafeFireAndForget(Task task, bool continueOnCapturedContext, Action<Exception>? onException)
    {
        try
        {
            await task.ConfigureAwait(continueOnCapturedContext);
        }
        catch (Exception ex) when (onException is not null)
        {
            onException(ex);
        }
    }
}
