/*
 * Two segment kinds; Guard is 0, the enum's default value.
 */
namespace PE.BarcodeLibrary.Encoders.Barcodemodel
{
    public enum SegmentType
    {
        Guard,
        Data
    }
}
