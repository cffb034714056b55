/*
 * Code 128 table choices; Auto is 0, the enum's default value.
 */
namespace PE.BarcodeLibrary.Encoders.Linear.Code128
{
    public enum Code128Table
    {
        Auto,
        A,
        B,
        C

    }
}
