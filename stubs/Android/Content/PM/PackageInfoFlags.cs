// Stand-in for Mono.Android's Android.Content.PM.PackageInfoFlags.
namespace Android.Content.PM
{
    /// <summary>
    /// Only these values are defined here; Android's PackageInfoFlags has many more flags.
    /// </summary>
    [Flags]
    public enum PackageInfoFlags
    {
        None = 0,
        Activities = 1,
        MetaData = 128,
    }
}
