/*
 * Layout orientation choices; Vertical is 0, the enum's default value.
 */
namespace PE.BarcodeLibrary.Encoders.Composite
{
    public enum Placement
    {
        Vertical,
        Horizontal
    }
}
