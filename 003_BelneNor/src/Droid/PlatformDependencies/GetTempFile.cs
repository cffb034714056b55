/*
 * Creates uniquely named temporary files and deletes them, swallowing any error from the delete.
 */
using PE.PrinterServices;

namespace BelneNor.Droid.PlatformDependencies
{
    public class GetTempFile : IGetTempFile
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which File.Create reopens; the caller owns the
        /// returned stream and closes it before calling Remove.
        /// </summary>
        public Stream Open(out string path)
        {
            var file = System.IO.Path.GetTempFileName();
            var stream = System.IO.File.Create(file);
            path = file;
            return stream;
        }

        public void Remove(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch
            {

            }
        }
    }
}
