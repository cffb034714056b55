// Stand-in for Mono.Android's Android.Views.Keycode.
namespace Android.Views
{
    public enum Keycode
    {
        Unknown = 0, Back = 4, Enter = 66, Del = 67, Tab = 61, Space = 62,
    }
}
