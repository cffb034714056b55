// Stand-in for Mono.Android's Java.Lang.Process: a started process of this machine and its output.
namespace Java.Lang
{
    public class Process : Object
    {
        private readonly System.Diagnostics.Process _process;

        internal Process(System.Diagnostics.Process process)
        {
            _process = process;
        }

        public System.IO.Stream InputStream => _process.StandardOutput.BaseStream;

        public int WaitFor()
        {
            _process.WaitForExit();
            return _process.ExitCode;
        }
    }
}
