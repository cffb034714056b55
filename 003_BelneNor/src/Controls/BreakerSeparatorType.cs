/*
 * Lists five separator styles: none, full frame, solid, dashed and ticks.
 */
namespace BelneNor.Controls
{
    public enum BreakerSeparatorType
    {
        None,
        FullFrame,
        Solid,
        Dashed,
        Ticks
    }
}
