/*
 * Lists nine header styles; most come in Ansi and Osha pairs, with SafetyFirst alone.
 */
namespace BelneNor.Models
{
    public enum SafetyHeader
    {
        CautionAnsi,
        CautionOsha,
        DangerAnsi,
        DangerOsha,
        NoticeAnsi,
        NoticeOsha,
        SafetyFirst,
        WarningAnsi,
        WarningOsha
    }
}
