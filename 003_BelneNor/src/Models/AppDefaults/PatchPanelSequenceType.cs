/*
 * Lists three sequence modes; None is zero and therefore the default.
 */
namespace BelneNor.Models.AppDefaults
{
    public enum PatchPanelSequenceType
    {
        None,
        Basic,
        Tia606BCompliant
    }
}
