/*
 * Page orientation, numbered explicitly: Default 0, Portrait 1, Landscape 2.
 */
namespace CymeNia.UDF
{
    public enum PageOrientation
    {
        Default = 0,
        Portrait = 1,
        Landscape = 2
    }
}
