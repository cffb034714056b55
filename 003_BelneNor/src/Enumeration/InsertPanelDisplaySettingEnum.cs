/*
 * Insert panel display setting with fixed values: 0 when tapped, 1 always.
 */
namespace BelneNor.Enumeration
{
    public enum InsertPanelDisplaySettingEnum
    {
        InsertPanelDisplay_WhenTapped = 0,
        InsertPanelDisplay_Always = 1
    }
}
