/*
 * Lists three file-load outcomes, Successful, WarningGiven and Failed, numbered 0 to 2.
 */
namespace BelneNor.Enumeration
{
    public enum LoadedFileSuccess
    {
        Successful,
        WarningGiven,
        Failed
    }
}
