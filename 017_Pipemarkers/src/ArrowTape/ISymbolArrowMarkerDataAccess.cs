/*
 * Declares access to symbol arrowmarker data: the US and European colour norms, and a chemical's
 * classification under a chosen norm, which is declared nullable.
 */
namespace Pipemarkers.ArrowTape
{
    public interface ISymbolArrowMarkerDataAccess
    {
        SymbolArrowmarkerColorNormStandard USColorNormStandard { get; }
        SymbolArrowmarkerColorNormStandard EuropeanColorNormStandard { get; }
        SymbolArrowmarkerClassification? GetClasificationFromChemicalName(string selectedItem, SymbolArrowmarkerColorNormStandard symbolarrowmarkerColorNormStandard);
    }
}
