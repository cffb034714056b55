// Stand-in for Mono.Android's Java.IO.InputStreamReader: the characters of a byte stream (UTF-8).
namespace Java.IO
{
    public class InputStreamReader : Reader
    {
        private readonly System.IO.StreamReader _reader;

        public InputStreamReader(System.IO.Stream stream)
        {
            _reader = new System.IO.StreamReader(stream);
        }

        internal override System.IO.TextReader TextReader => _reader;
    }
}
