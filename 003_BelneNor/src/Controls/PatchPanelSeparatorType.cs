/*
 * Lists four separator styles. None comes last here, so its underlying value is 3.
 */
namespace BelneNor.Controls
{
    public enum PatchPanelSeparatorType
    {
        SolidLines,
        DashedLines,
        Tics,
        None
    }
}
