// Stand-in for Mono.Android's Android.OS.Handler: posts callbacks to its looper's queue.
namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()"))
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper ?? throw new Java.Lang.NullPointerException("looper");
        }

        public Looper Looper { get; }

        public bool Post(Action action) => Looper.Queue.Enqueue(this, action, 0);

        public bool Post(Java.Lang.IRunnable r) => Looper.Queue.Enqueue(this, r.Run, 0);

        public bool PostDelayed(Action action, long delayMillis) => Looper.Queue.Enqueue(this, action, delayMillis);

        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => Looper.Queue.Enqueue(this, r.Run, delayMillis);

        public void RemoveCallbacks(Action action) => Looper.Queue.Remove(this, action);

        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Looper.Queue.RemoveAll(this, token);

        public bool HasCallbacks(Action action) => Looper.Queue.Has(this, action);
    }
}
