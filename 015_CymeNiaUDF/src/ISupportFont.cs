/*
 * Implemented by objects that can return the UdfFont they use.
 */
namespace CymeNia.UDF
{
    public interface ISupportFont
    {
        UdfFont GetFont();
    }
}
