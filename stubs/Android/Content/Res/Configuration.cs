// Stand-in for Mono.Android's Android.Content.Res.Configuration: orientation follows the stand-in screen's size.
namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation => Android.StandIn.AndroidHost.ScreenWidthPixels > Android.StandIn.AndroidHost.ScreenHeightPixels ? Orientation.Landscape : Orientation.Portrait;

        public Java.Util.Locale Locale => Java.Util.Locale.Default;
    }
}
