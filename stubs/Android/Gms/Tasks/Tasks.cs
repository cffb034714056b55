// Stand-in for Google Play services' Android.Gms.Tasks.Tasks.
namespace Android.Gms.Tasks
{
    public static class Tasks
    {
        /// <summary>
        /// A task that has already completed with <paramref name="result"/>.
        /// </summary>
        public static Task ForResult(Java.Lang.Object result) => new CompletedTask(result);
    }
}
