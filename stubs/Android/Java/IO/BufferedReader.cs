// Stand-in for Mono.Android's Java.IO.BufferedReader: reads another reader line by line.
namespace Java.IO
{
    public class BufferedReader : Reader
    {
        private readonly Reader _in;

        public BufferedReader(Reader reader)
        {
            _in = reader;
        }

        internal override System.IO.TextReader TextReader => _in.TextReader;

        /// <summary>
        /// The next line without its end, or null at the end of the stream.
        /// </summary>
        public string ReadLine() => TextReader.ReadLine();
    }
}
