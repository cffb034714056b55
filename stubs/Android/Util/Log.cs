// Stand-in for Mono.Android's Android.Util.Log: writes "L/tag: message" lines to the console, as logcat shows them,
// and keeps them for a logcat dump (Java.Lang.Runtime.Exec("logcat", "-d", ...)).
namespace Android.Util
{
    public static class Log
    {
        static readonly object s_lock = new object();
        static readonly System.Text.StringBuilder s_buffer = new System.Text.StringBuilder();

        static int Write(char level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            lock (s_lock)
            {
                Console.WriteLine(line);
                s_buffer.AppendLine(line);
            }
            return line.Length;
        }

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write('E', tag, msg + Environment.NewLine + tr);
        public static int Wtf(string tag, string msg) => Write('A', tag, msg);

        /// <summary>What logcat -d prints: the lines written so far.</summary>
        internal static string Dump()
        {
            lock (s_lock)
                return s_buffer.ToString();
        }
    }
}
