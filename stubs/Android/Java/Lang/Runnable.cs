// Stand-in for Mono.Android's Java.Lang.Runnable: wraps an Action.
namespace Java.Lang
{
    public sealed class Runnable : Object, IRunnable
    {
        readonly Action _handler;

        public Runnable(Action handler)
        {
            _handler = handler;
        }

        public void Run() => _handler();
    }
}
