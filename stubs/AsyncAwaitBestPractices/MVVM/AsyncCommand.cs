// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here), written from its callers.

namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// A command that runs an async delegate; the command parameter is not passed on.
/// </summary>
public class AsyncCommand : BaseAsyncCommand
{
    private readonly Func<Task> _execute;

    public AsyncCommand(Func<Task> execute, Func<object?, bool>? canExecute = null, Action<Exception>? onException = null, bool continueOnCapturedContext = false)
        : base(canExecute, onException, continueOnCapturedContext)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    private protected override Task ExecuteAsync(object? parameter) => _execute();
}
