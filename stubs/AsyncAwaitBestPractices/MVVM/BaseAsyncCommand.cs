// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here), written from its callers.

using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// What <see cref="AsyncCommand"/> and <see cref="AsyncCommand{T}"/> share: the command runs its
/// delegate through SafeFireAndForget, so exceptions reach <c>onException</c>.
/// </summary>
public abstract class BaseAsyncCommand : ICommand
{
    private readonly Func<object?, bool>? _canExecute;
    private readonly Action<Exception>? _onException;
    private readonly bool _continueOnCapturedContext;

    protected BaseAsyncCommand(Func<object?, bool>? canExecute, Action<Exception>? onException, bool continueOnCapturedContext)
    {
        _canExecute = canExecute;
        _onException = onException;
        _continueOnCapturedContext = continueOnCapturedContext;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object? parameter) => ExecuteAsync(parameter).SafeFireAndForget(_onException, _continueOnCapturedContext);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    private protected abstract Task ExecuteAsync(object? parameter);
}
