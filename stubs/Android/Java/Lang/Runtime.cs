// Stand-in for Mono.Android's Java.Lang.Runtime (the memory figures of the app's heap), answered from the .NET garbage collector;
// Exec starts a process of this machine.
namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime() => s_runtime;

        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        public long TotalMemory() => GC.GetTotalMemory(false);

        /// <summary>
        /// Starts the command as a process of this machine; a command that cannot be started throws
        /// an IOException, as on a phone.
        /// </summary>
        public Process Exec(string[] command)
        {
            // logcat is Android's own: "logcat -d" dumps the log the app has written (Android.Util.Log) and ends.
            if (command[0] == "logcat")
                return new Process(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(Android.Util.Log.Dump())));
            var info = new System.Diagnostics.ProcessStartInfo(command[0]) { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string argument in command.Skip(1))
                info.ArgumentList.Add(argument);
            try
            {
                return new Process(System.Diagnostics.Process.Start(info));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }

        public long FreeMemory() => Math.Max(0, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false));
    }
}
