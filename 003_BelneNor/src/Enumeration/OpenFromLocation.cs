/*
 * Explicit values skip 3: DoNotTrack is 4 and TemplatesPage is 5.
 */
namespace BelneNor.Enumeration
{
    public enum OpenFromLocation
    {
        Local = 0,
        FromEmail = 1,
        FromRecent = 2,
        DoNotTrack = 4,
        TemplatesPage = 5
    }
}
