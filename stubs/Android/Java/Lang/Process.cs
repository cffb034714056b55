// Stand-in for Mono.Android's Java.Lang.Process: a started process of this machine and its output, or the output of
// one of Android's own commands (logcat).
namespace Java.Lang
{
    public class Process : Object
    {
        private readonly System.Diagnostics.Process _process;

        private readonly System.IO.Stream _output;

        internal Process(System.Diagnostics.Process process)
        {
            _process = process;
        }

        internal Process(System.IO.Stream output)
        {
            _output = output;
        }

        public System.IO.Stream InputStream => _output ?? _process.StandardOutput.BaseStream;

        public int WaitFor()
        {
            if (_process == null)
                return 0;
            _process.WaitForExit();
            return _process.ExitCode;
        }
    }
}
