// Stand-in for Mono.Android's Android.OS.Looper: a thread that runs a message queue. The main looper is the
// thread that called PrepareMainLooper and Loop (the host's), or else a background thread started on first use.
namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly ThreadLocal<Looper> s_current = new ThreadLocal<Looper>();
        static readonly object s_mainLock = new object();
        static Looper s_main;

        Looper(Thread thread)
        {
            Thread = thread;
            Queue = new MessageQueue();
        }

        internal Thread Thread { get; private set; }

        public MessageQueue Queue { get; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        public static Looper MainLooper
        {
            get
            {
                lock (s_mainLock)
                {
                    if (s_main == null)
                        s_main = StartThread("main");
                    return s_main;
                }
            }
        }

        public static Looper MyLooper() => s_current.Value;

        public static void Prepare()
        {
            if (s_current.Value != null)
                throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
            s_current.Value = new Looper(System.Threading.Thread.CurrentThread);
        }

        public static void PrepareMainLooper()
        {
            Prepare();
            lock (s_mainLock)
            {
                if (s_main != null)
                    throw new Java.Lang.IllegalStateException("The main Looper has already been prepared.");
                s_main = s_current.Value;
            }
        }

        public static void Loop()
        {
            var looper = MyLooper() ?? throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            looper.Queue.Loop();
        }

        /// <summary>
        /// Quitting the main looper is allowed here, while Android throws IllegalStateException for
        /// it.
        /// </summary>
        public void Quit() => Queue.Quit();

        /// <summary>
        /// Drops pending callbacks just as Quit does, unlike Android's QuitSafely, which still runs
        /// those already due.
        /// </summary>
        public void QuitSafely() => Queue.Quit();

        internal static Looper StartThread(string name)
        {
            Looper looper = null;
            using var ready = new ManualResetEventSlim();
            var thread = new System.Threading.Thread(() =>
            {
                Prepare();
                looper = MyLooper();
                ready.Set();
                Loop();
            })
            { IsBackground = true, Name = name };
            thread.Start();
            ready.Wait();
            return looper;
        }
    }
}
