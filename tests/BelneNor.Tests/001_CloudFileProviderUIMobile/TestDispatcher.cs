using Microsoft.Maui.Dispatching;

namespace BelneNor.Tests.CloudFileProviderUIMobile;

/// <summary>
/// Runs everything dispatched at once on the calling thread, as if every thread were the main one.
/// </summary>
sealed class TestDispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher GetForCurrentThread() => this;
}
