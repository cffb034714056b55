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
    PreviewPrintOffsets
}
