/*
 * Lists seven file families. Template is separate from LabelOrTemplate, and Unknown is last.
 */
namespace BelneNor.Data
{
    public enum FileTypeFamilies
    {
        LabelOrTemplate,
        Csv,
        Font,
        Image,
        Template,
        Part,
        Unknown
    }
}
