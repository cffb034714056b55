/*
 * Carries the result of comparing a database part with the part the printer reports as loaded,
 * plus a match flag and a related part name.
 */
using PE.PrinterServices;
using CymeNia.LabelPartsDB;

namespace BelneNor.ExtensionMethods;

public class PrinterPartCheckResult
{
    public LabelPartInfo? DbPartInfo { get; set; }

    public BiDiPartInfo? LoadedPartInfo { get; set; }

    public bool PartMatches { get; set; }

    public string? RelatedPartName { get; set; }
}
