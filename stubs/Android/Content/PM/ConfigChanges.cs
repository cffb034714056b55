// Stand-in for Mono.Android's Android.Content.PM.ConfigChanges.
namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 4, Keyboard = 16, KeyboardHidden = 32, Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096,
    }
}
