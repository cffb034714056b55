namespace CymeNia.Common;

/// <summary>
/// How colour is put on the label: the printer's best, one colour (with or without spot
/// colours), monochrome, or no colour at all. Read by the label properties (012), the print
/// options (013) and the app's printer data (003).
/// </summary>
public enum ColorType
{
    PrinterBest,
    MonoColor,
    MonoColorWithSpotColors,
    Monochrome,
    NoColor
}
