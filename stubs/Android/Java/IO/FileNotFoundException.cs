// Stand-in for Mono.Android's Java.IO.FileNotFoundException.
namespace Java.IO
{
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }
}
