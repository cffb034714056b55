namespace PE.Renderers;

/// <summary>
/// The purpose of the render pass. Renderers may draw differently for each mode.
/// </summary>
public enum DrawMode
{
    Design,
    Preview,
    Print,
    Cut,
    PreviewPrintOffsets,
    // The print options' names (013): the job's default, and the print and cut passes, which render
    // as Print and Cut do (Generating: a label rendered into the print data).
    Monochrome,
    ForPrinting = Print,
    ForCutting = Cut,
    Generating = Print
}
