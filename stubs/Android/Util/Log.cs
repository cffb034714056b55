// Stand-in for Mono.Android's Android.Util.Log: writes "L/tag: message" lines to the console, as logcat shows them.
namespace Android.Util
{
    public static class Log
    {
        static readonly object s_lock = new object();

        static int Write(char level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            lock (s_lock)
                Console.WriteLine(line);
            return line.Length;
        }

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write('E', tag, msg + Environment.NewLine + tr);
        public static int Wtf(string tag, string msg) => Write('A', tag, msg);
    }
}
