/*
 * Lists three levels: Information 0, Warning 1 and Error 2.
 */
namespace BelneNor
{
    public enum ErrorType
    {
        Information, Warning, Error
    }
}
