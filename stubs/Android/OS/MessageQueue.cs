// Stand-in for Android's android.os.MessageQueue: callbacks ordered by due time, run one at a time by the
// looper's thread.
using System.Diagnostics;

namespace Android.OS
{
    public sealed class MessageQueue : Java.Lang.Object
    {
        sealed class Entry
        {
            public long Due;
            public long Seq;
            public Handler Handler;
            public Action Action;
            public Java.Lang.Object Token;
        }

        readonly List<Entry> _entries = new List<Entry>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        long _seq;
        bool _quit;

        internal long Now => _clock.ElapsedMilliseconds;

        internal bool Enqueue(Handler handler, Action action, long delayMillis, Java.Lang.Object token = null)
        {
            lock (_entries)
            {
                if (_quit)
                    return false;
                var entry = new Entry { Due = Now + Math.Max(0, delayMillis), Seq = _seq++, Handler = handler, Action = action, Token = token };
                var index = _entries.FindIndex(e => e.Due > entry.Due);
                _entries.Insert(index < 0 ? _entries.Count : index, entry);
                Monitor.PulseAll(_entries);
                return true;
            }
        }

        internal void Remove(Handler handler, Action action)
        {
            lock (_entries)
                _entries.RemoveAll(e => e.Handler == handler && Equals(e.Action, action));
        }

        internal void RemoveAll(Handler handler, Java.Lang.Object token)
        {
            lock (_entries)
                _entries.RemoveAll(e => e.Handler == handler && (token == null || e.Token == token));
        }

        internal bool Has(Handler handler, Action action)
        {
            lock (_entries)
                return _entries.Any(e => e.Handler == handler && (action == null || Equals(e.Action, action)));
        }

        internal void Quit()
        {
            lock (_entries)
            {
                _quit = true;
                _entries.Clear();
                Monitor.PulseAll(_entries);
            }
        }

        /// <summary>Runs due callbacks until Quit.</summary>
        internal void Loop()
        {
            while (true)
            {
                Entry next;
                lock (_entries)
                {
                    while (true)
                    {
                        if (_quit)
                            return;
                        if (_entries.Count > 0)
                        {
                            var wait = _entries[0].Due - Now;
                            if (wait <= 0)
                                break;
                            Monitor.Wait(_entries, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(_entries);
                        }
                    }
                    next = _entries[0];
                    _entries.RemoveAt(0);
                }

                try
                {
                    next.Action();
                }
                catch (System.Exception ex)
                {
                    // An exception nobody handles is only logged and the loop goes on, where on
                    // Android it would end the app.
                    if (!Android.Runtime.AndroidEnvironment.Raise(ex))
                        Android.Util.Log.Error("Looper", "Uncaught exception in a posted callback: " + ex);
                }
            }
        }
    }
}
