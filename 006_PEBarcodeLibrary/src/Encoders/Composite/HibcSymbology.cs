/*
 * Four symbology choices; Code39 is 0, the enum's default value.
 */
namespace PE.BarcodeLibrary.Encoders.Composite
{
    public enum HibcSymbology
    {
        Code39,
        Code128,
        CodablockF,
        DataMatrix
    }
}
