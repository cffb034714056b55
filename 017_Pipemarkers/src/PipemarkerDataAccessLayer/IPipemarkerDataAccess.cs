/*
 * Declares lookup of a pipemarker classification by chemical name, either with a colour norm
 * standard, without one, or with the standard given as a string.
 */
namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public interface IPipeMarkerDataAccess
    {
        PipemarkerColorNormStandard ColorNormStandard { get; }
        PipemarkerClassification GetClasificationFromChemicalName(string selectedItem, PipemarkerColorNormStandard pipemarkerColorNormStandard);
        PipemarkerClassification GetClasificationFromChemicalName(string selectedItem);
        PipemarkerClassification GetClasificationFromChemicalName(string chemicalName, string standard);
    }
}
