/*
 * Defines the symbol arrowmarker variants, the colour standards they follow, and which way their
 * arrows point, including both ways.
 */
namespace Pipemarkers.ArrowTape
{
    public enum SymbolArrowmarkerType
    {
        Standard,
        Rollform,
        SymbolAndArrowTape,
        SafetyHeaderArrowmarker
    }

    public enum SymbolArrowmarkerStandard
    {
        US,
        EuropeanHSID,
        EuropeanCLP
    }

    public enum ArrowDirection
    {
        Left,
        Right,
        Both,
    }
}
