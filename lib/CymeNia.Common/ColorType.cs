namespace CymeNia.Common;

/// <summary>
/// How colour reaches the label: the printer's best colour, one ribbon colour, or one ribbon
/// colour with spot colours.
/// </summary>
public enum ColorType
{
    PrinterBest,
    MonoColor,
    MonoColorWithSpotColors
}
