/*
 * Lists seven input kinds; Text is zero and None comes last.
 */
namespace BelneNor.Models
{
    public enum InputDataType
    {
        Text,
        Sequence,
        DateTime,
        Spreadsheet,
        Scanner,
        Image,
        None
    }
}
