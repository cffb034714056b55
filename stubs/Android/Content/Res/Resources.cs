// Stand-in for Mono.Android's Android.Content.Res.Resources.
namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public static Resources System => Instance;

        /// <summary>
        /// Each read gives a new default DisplayMetrics here, not the device's.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();

        public Configuration Configuration => new Configuration();
    }
}
