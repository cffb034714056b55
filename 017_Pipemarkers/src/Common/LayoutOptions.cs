/*
 * Names the two layout modes, relative and absolute.
 */
namespace Pipemarkers.Common
{
    public enum LayoutOptions
    {
        Relative,
        Absolute
    }
}
