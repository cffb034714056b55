namespace CymeNia.Common;

/// <summary>
/// When the printer cuts the labels of a job. The value goes to the printer as "Cut;value" (see
/// PrintOptions.UserPostPrintOperation): 0 cuts after each label, 2 at the end of the job, 4 after a
/// number of label rows. The screens and the print generators name the same choice differently, so
/// those names share one value.
/// </summary>
public enum EndOfJobCutOption
{
    EndOfLabel = 0,
    FullCut = EndOfLabel,
    AfterLabel = EndOfLabel,
    CutAfterLabel = EndOfLabel,
    Cut = EndOfLabel,
    Default = 1,
    EndOfJob = 2,
    AtEndOfJob = EndOfJob,
    CutAfterJob = EndOfJob,
    EndCut = EndOfJob,
    Never = 3,
    NoCut = Never,
    PartialCutAfterLabelRow = 4,
    CutAfterSpecifiedRow = PartialCutAfterLabelRow,
    AfterXLabels = PartialCutAfterLabelRow,
    RowsOfLabels = PartialCutAfterLabelRow,
    FixedLength = 5,
    PerJobFixedLength = 6,
    CutAfterRange = 7,
    AtEndOfPage = 8,
    InAMulti = 9,
    PrintMultiLabelDontCut = 10,
    NoCutOrAdvance = 11
}
