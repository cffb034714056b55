namespace Pipemarkers.ArrowTape;

/// <summary>
/// Defines Symbolarrowmarker Width and Length values
/// per pipe diameter
/// </summary>
public class StandardSymbolArrowmarkerDimension
{

    /// <summary>
    /// Pipe Diameter
    /// </summary>
    public string PipeDiameter { get; set; }
    /// <summary>
    /// Symbolarrowmarker Length
    /// </summary>
    public double SymbolArrowmarkerLength { get; set; }

    /// <summary>
    /// Symbolarrowmarker Width
    /// </summary>
    public double SymbolArrowmarkerWidth { get; set; }
    /// <summary>
    /// Symbolmarker Printed media width
    /// </summary>
    public double SymbolArrowmarkerMediaWidth { get; set; }
    /// <summary>
    /// TextHeight
    /// </summary>
    public double TextHeight { get; set; }

    /// <summary>
    /// Initialize the StandardSymbolarrowmarkerDimension Class
    /// </summary>
    public StandardSymbolArrowmarkerDimension(string pipeDiameter, double symbolarrowmarkerWidth, double symbolarrowmarkerMediaWidth, double symbolarrowmarkerLength, double textHeight)
    {
        // Values are stored as given; no range or consistency between width, media width and
        // length is checked.
        PipeDiameter = pipeDiameter;
        SymbolArrowmarkerWidth = symbolarrowmarkerWidth;
        SymbolArrowmarkerMediaWidth = symbolarrowmarkerMediaWidth;
        SymbolArrowmarkerLength = symbolarrowmarkerLength;
        TextHeight = textHeight;
    }
}
