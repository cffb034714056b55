/*
 * Lists part check states: unknown, checking, matches, mismatch, and Tls2200Unknown.
 */
namespace BelneNor.ViewModels
{
    public enum PrinterPartStatus
    {
        Unknown,
        Checking,
        Matches,
        Mismatch,
        Tls2200Unknown
    }
}
