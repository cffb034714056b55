// Stand-in for Mono.Android's Java.IO.File: a path on this machine.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child))
        {
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public string AbsolutePath { get; }
        /// <summary>
        /// This is the absolute path here; Java's getPath gives the path as passed, which may be
        /// relative.
        /// </summary>
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        public bool IsDirectory => Directory.Exists(AbsolutePath);
        /// <summary>
        /// Always true here; Java returns false when the directory already exists.
        /// </summary>
        public bool Mkdirs() { Directory.CreateDirectory(AbsolutePath); return true; }
        public bool Delete()
        {
            if (System.IO.File.Exists(AbsolutePath)) { System.IO.File.Delete(AbsolutePath); return true; }
            if (Directory.Exists(AbsolutePath)) { Directory.Delete(AbsolutePath); return true; }
            return false;
        }

        /// <summary>
        /// Everyone may read the file unless <paramref name="ownerOnly"/>; the other permissions are kept.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!Exists() || OperatingSystem.IsWindows())
                return false;
            UnixFileMode read = ownerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            UnixFileMode mode = System.IO.File.GetUnixFileMode(AbsolutePath);
            System.IO.File.SetUnixFileMode(AbsolutePath, readable ? mode | read : mode & ~read);
            return true;
        }

        public override string ToString() => AbsolutePath;
    }
}
