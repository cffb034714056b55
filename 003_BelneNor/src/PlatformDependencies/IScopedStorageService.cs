/*
 * Single-method contract that copies files; it takes and returns nothing.
 */
namespace BelneNor.PlatformDependencies
{
    public interface IScopedStorageService
    {
        void CopyFiles();
    }
}
