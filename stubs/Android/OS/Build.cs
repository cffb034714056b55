// Stand-in for Mono.Android's Android.OS.Build: what the stand-in phone says it is (Android.StandIn.AndroidHost
// holds the settings).
namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer => Android.StandIn.AndroidHost.Manufacturer;
        public static string Model => Android.StandIn.AndroidHost.Model;
        /// <summary>
        /// Brand, Device and Product reuse manufacturer and model here; a phone reports each
        /// separately.
        /// </summary>
        public static string Brand => Android.StandIn.AndroidHost.Manufacturer;
        public static string Device => Android.StandIn.AndroidHost.Model;
        public static string Product => Android.StandIn.AndroidHost.Model;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.StandIn.AndroidHost.SdkInt;
            public static string Release => Android.StandIn.AndroidHost.Release;
        }
    }
}
