/*
 * Lists three separator styles, with None first so that it is the zero default.
 */
namespace BelneNor.Controls
{
    public enum TerminalBlockSeparatorType
    {
        None,
        Solid,
        Ticks
    }
}
