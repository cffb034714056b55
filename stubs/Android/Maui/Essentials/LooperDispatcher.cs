// Stand-in for MAUI's Android dispatcher: work is posted to the main looper's thread, as on a phone.
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class LooperDispatcherProvider : IDispatcherProvider
    {
        readonly LooperDispatcher _main = new LooperDispatcher();

        public IDispatcher GetForCurrentThread() => Android.OS.Looper.MainLooper.IsCurrentThread ? _main : null;
    }

    sealed class LooperDispatcher : IDispatcher
    {
        readonly Android.OS.Handler _handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);

        public bool IsDispatchRequired => !Android.OS.Looper.MainLooper.IsCurrentThread;

        public bool Dispatch(Action action) => _handler.Post(action);

        public bool DispatchDelayed(TimeSpan delay, Action action) => _handler.PostDelayed(action, (long)delay.TotalMilliseconds);

        public IDispatcherTimer CreateTimer() => new LooperTimer(this);

        sealed class LooperTimer : IDispatcherTimer
        {
            readonly LooperDispatcher _dispatcher;
            int _generation;

            public LooperTimer(LooperDispatcher dispatcher) => _dispatcher = dispatcher;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning { get; private set; }
            public event EventHandler Tick;

            public void Start()
            {
                if (IsRunning)
                    return;
                IsRunning = true;
                Schedule(++_generation);
            }

            public void Stop()
            {
                IsRunning = false;
                _generation++;
            }

            void Schedule(int generation) => _dispatcher.DispatchDelayed(Interval, () =>
            {
                if (!IsRunning || generation != _generation)
                    return;
                Tick?.Invoke(this, EventArgs.Empty);
                if (IsRepeating && IsRunning && generation == _generation)
                    Schedule(generation);
                else
                    IsRunning = false;
            });
        }
    }
}
