/*
 * Lists thirteen app kinds with explicit values 0 through 12, so stored numbers keep their meaning
 * even if members are reordered.
 */
namespace BelneNor.Models.AppDefaults
{
    public enum AppType
    {
        CableFlag = 0,
        CableWrap = 1,
        CableWrapSleeve = 2,
        Custom = 3,
        PatchPanel = 4,
        Template = 5,
        Slide = 6,
        Vial = 7,
        Tube = 8,
        UsPipemarker = 9,
        Safety = 10,
        BreakerBox = 11,
        TerminalBlock = 12
    }
}
