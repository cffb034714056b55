// Stand-in for Mono.Android's Android.Util.DisplayMetrics: the stand-in screen (Android.StandIn.AndroidHost).
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => Android.StandIn.AndroidHost.ScreenWidthPixels;
        public int HeightPixels => Android.StandIn.AndroidHost.ScreenHeightPixels;
        public float Density => Android.StandIn.AndroidHost.ScreenDensity;
        /// <summary>
        /// Stays equal to Density here; Android scales it by the user's font size.
        /// </summary>
        public float ScaledDensity => Density;
        public int DensityDpi => (int)Math.Round(Density * 160);
        public float Xdpi => Density * 160;
        public float Ydpi => Density * 160;
    }
}
