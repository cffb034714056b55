// Stand-in for Google Play services' Android.Gms.Location.LocationRequest.
namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;
        public const int PriorityLowPower = 104;

        public int Priority { get; private set; }
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }

        /// <summary>
        /// Priority and intervals start at zero here; Google's start at balanced power accuracy and
        /// a one-hour interval.
        /// </summary>
        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
    }
}
