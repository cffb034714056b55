/*
 * Lists three change kinds, Safe, Breaking and Scalable, with Safe as the default.
 */
namespace BelneNor.Models.AppDefaults
{
    public enum ModelChangeType
    {
        Safe,
        Breaking,
        Scalable
    }
}
