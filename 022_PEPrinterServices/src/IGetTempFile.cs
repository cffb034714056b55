using System.IO;

namespace PE.PrinterServices
{
    /// <summary>
    /// Opens a temp file stream; its returned path is later given to Remove.
    /// </summary>
    public interface IGetTempFile
    {
        Stream Open(out string path);
        void Remove(string path);
    }
}
