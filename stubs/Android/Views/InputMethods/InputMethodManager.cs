// Stand-in for Mono.Android's Android.Views.InputMethods.InputMethodManager: the soft keyboard (there is none on
// screen here; hiding it always succeeds).
namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText => false;

        public static InputMethodManager FromContext(Android.Content.Context context) =>
            (InputMethodManager)context.GetSystemService(Android.Content.Context.InputMethodService);

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;

        public bool ShowSoftInput(View view, int flags) => true;
    }
}
