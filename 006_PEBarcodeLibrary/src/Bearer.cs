/*
 * Bearer choices; None is 0, so it is the default value.
 */
namespace PE.BarcodeLibrary
{
    public enum Bearer
    {
        None,
        BearerBars,
        BearerBox
    }
}
