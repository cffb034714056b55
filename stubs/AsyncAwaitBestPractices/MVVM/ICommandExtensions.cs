// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here), written from its callers.

using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM;

public static class ICommandExtensions
{
    /// <summary>
    /// Raises CanExecuteChanged on an async command that is held as a plain ICommand.
    /// </summary>
    public static void RaiseCanExecuteChanged(this ICommand command)
    {
        if (command is BaseAsyncCommand asyncCommand)
        {
            asyncCommand.RaiseCanExecuteChanged();
        }
    }
}
