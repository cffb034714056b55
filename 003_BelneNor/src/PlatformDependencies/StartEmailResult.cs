/*
 * Lists four email start outcomes; Sent is zero and therefore the default.
 */
namespace BelneNor.PlatformDependencies
{
    public enum StartEmailResult
    {
        Sent,
        NotConfigured,
        Error,
        Cancelled
    }
}
