// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here), written from its callers.

using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM;

/// <summary>
/// An async command taking a parameter of type <typeparamref name="T"/>.
/// </summary>
public interface IAsyncCommand<T> : ICommand
{
    void RaiseCanExecuteChanged();
}
