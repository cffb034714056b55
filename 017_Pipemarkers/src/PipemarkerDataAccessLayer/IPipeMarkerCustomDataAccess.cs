/*
 * Declares a data source that loads custom pipemarker data when asked.
 */
namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public interface IPipeMarkerCustomDataAccess
    {
        void Load();
    }
}
