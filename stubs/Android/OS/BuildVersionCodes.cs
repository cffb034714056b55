// Stand-in for Mono.Android's Android.OS.BuildVersionCodes (API levels).
namespace Android.OS
{
    /// <summary>
    /// Android API level numbers, with fewer members than Mono.Android's enum.
    /// </summary>
    public enum BuildVersionCodes
    {
        Base = 1, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34, VanillaIceCream = 35, Baklava = 36,
    }
}
