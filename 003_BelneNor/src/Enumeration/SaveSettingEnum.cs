/*
 * Save setting with fixed values: 0 always, 1 ask, 2 never.
 */
namespace BelneNor.Enumeration
{
    public enum SaveSettingEnum
    {
        SaveSetting_Always = 0,
        SaveSetting_Ask = 1,
        SaveSetting_Never = 2
    }
}
