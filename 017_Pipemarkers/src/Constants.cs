/*
 * Holds the background colour margins and the enums that select a pipemarker's kind, colour
 * standard, tape graphics and arrow direction.
 */
namespace Pipemarkers
{
    public static class Constants
    {
        public const double BACKGROUND_COLOR_MARGIN = 0.05;
        public const double BACKGROUND_COLOR_TOP_MARGIN = 0.075;
    }

    public enum PipemarkerType
    {
        Standard,
        Rollform,
        SymbolAndArrowTape,
        ArrowBand,
        Underground,
        GasTransmission
    }

    /// <summary>
    /// This is a separate type from the enum of the same name in Pipemarkers.ArrowTape, so values
    /// pass between them only by a cast.
    /// </summary>
    public enum SymbolArrowTapeGraphicsType
    {
        Arrow,
        Image
    }

    public enum PipemarkerStandard
    {
        /// <summary>
        /// None is zero, so an unset or default value means no standard.
        /// </summary>
        None = 0,
        US,
        EuropeanHSID,
        EuropeanCLP,
        UK,
        Australian
    }

    public enum ArrowDirection
    {
        Left,
        Right,
        Both,
    }
}
