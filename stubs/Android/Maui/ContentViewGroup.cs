// Stand-in for MAUI's Android-only Microsoft.Maui.Platform.ContentViewGroup: the native view of a ContentView.
namespace Microsoft.Maui.Platform
{
    public class ContentViewGroup : Android.Views.ViewGroup
    {
        public ContentViewGroup(Android.Content.Context context) : base(context)
        {
        }
    }
}
