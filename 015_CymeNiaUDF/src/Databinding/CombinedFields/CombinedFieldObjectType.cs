/*
 * Kinds of piece a combined field holds, from plain fields to special characters.
 */
namespace CymeNia.UDF.Databinding.CombinedFields
{
    public enum CombinedFieldObjectType
    {
        Field,
        Separator,
        NewSeparator,
        LineBreak,
        DateTimeField,
        SpecialChar
    }
}
