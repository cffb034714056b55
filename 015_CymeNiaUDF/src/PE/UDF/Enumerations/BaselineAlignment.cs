/*
 * Baseline alignment choices for text, from Top through Subscript and Superscript.
 */
namespace PE.UDF.Enumerations
{
    public enum BaselineAlignment
    {
        Top,
        Center,
        Bottom,
        Baseline,
        TextTop,
        TextBottom,
        Subscript,
        Superscript
    }
}
