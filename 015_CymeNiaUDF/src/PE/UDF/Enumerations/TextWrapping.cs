/*
 * Text wrap modes: no wrap, wrap, or wrap with overflow.
 */
namespace PE.UDF.Enumerations
{
    public enum TextWrapping
    {
        NoWrap,
        Wrap,
        WrapWithOverflow,
    }
}
