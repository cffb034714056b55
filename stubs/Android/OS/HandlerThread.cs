// Stand-in for Mono.Android's Android.OS.HandlerThread: a thread with its own looper.
namespace Android.OS
{
    public class HandlerThread : Java.Lang.Object
    {
        readonly string _name;
        Looper _looper;

        public HandlerThread(string name)
        {
            _name = name;
        }

        public Looper Looper => _looper;

        public void Start()
        {
            if (_looper != null)
                throw new Java.Lang.IllegalStateException("Thread already started");
            _looper = Looper.StartThread(_name);
        }

        public bool Quit()
        {
            _looper?.Quit();
            return _looper != null;
        }

        /// <summary>
        /// QuitSafely here drops all pending callbacks; Android's still runs due ones.
        /// </summary>
        public bool QuitSafely() => Quit();
    }
}
