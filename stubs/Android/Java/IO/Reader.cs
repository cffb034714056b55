// Stand-in for Mono.Android's Java.IO.Reader: the base of the character readers.
namespace Java.IO
{
    public abstract class Reader : Java.Lang.Object
    {
        internal abstract System.IO.TextReader TextReader { get; }

        public virtual void Close() => TextReader.Dispose();
    }
}
