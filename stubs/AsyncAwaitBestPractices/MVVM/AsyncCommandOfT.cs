// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here), written from its callers.

namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// A command that runs an async delegate with the command parameter, cast to <typeparamref name="T"/>
/// (null gives the default of <typeparamref name="T"/>).
/// </summary>
public class AsyncCommand<T> : BaseAsyncCommand, IAsyncCommand<T>
{
    private readonly Func<T, Task> _execute;

    public AsyncCommand(Func<T, Task> execute, Func<object?, bool>? canExecute = null, Action<Exception>? onException = null, bool continueOnCapturedContext = false)
        : base(canExecute, onException, continueOnCapturedContext)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    private protected override Task ExecuteAsync(object? parameter)
    {
        // A parameter of another type gives a faulted task, so the error reaches onException.
        if (parameter is not null && parameter is not T)
        {
            return Task.FromException(new InvalidCastException($"The command parameter is a {parameter.GetType()}, not a {typeof(T)}."));
        }

        return _execute(parameter is null ? default! : (T)parameter);
    }
}
