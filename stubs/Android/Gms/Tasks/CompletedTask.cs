// Stand-in for Google Play services' completed task (what Tasks.ForResult gives).
namespace Android.Gms.Tasks
{
    internal sealed class CompletedTask : Task
    {
        public CompletedTask(Java.Lang.Object result)
        {
            Result = result;
        }

        public Java.Lang.Object Result { get; }

        /// <summary>
        /// The task is complete already, so the listener is told on the main thread's next turn.
        /// </summary>
        public override Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => listener.OnComplete(this));
            return this;
        }
    }
}
