// Stand-in for Mono.Android's Android.Views.Window: an activity's window with its decor view.
namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        internal Window(Android.Content.Context context)
        {
            DecorView = new ViewGroup(context) { Id = Android.Resource.Id.Content };
            DecorView.Layout(0, 0, Android.StandIn.AndroidHost.ScreenWidthPixels, Android.StandIn.AndroidHost.ScreenHeightPixels);
        }

        public View DecorView { get; }
    }
}
