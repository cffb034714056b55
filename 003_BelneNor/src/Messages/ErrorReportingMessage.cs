/*
 * Carries no data; receivers react only to its type arriving.
 */
namespace BelneNor.Messages
{
    public sealed class ErrorReportingMessage
    {
    }
}
