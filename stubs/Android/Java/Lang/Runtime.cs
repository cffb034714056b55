// Stand-in for Mono.Android's Java.Lang.Runtime (the memory figures of the app's heap), answered from the .NET garbage collector.
namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime() => s_runtime;

        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        public long TotalMemory() => GC.GetTotalMemory(false);

        public long FreeMemory() => Math.Max(0, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false));
    }
}
