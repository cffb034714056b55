/*
 * Holds two zone-shape names as text and two integer build numbers; const values compile into each
 * caller.
 */
namespace PE.MonitoringEngine.Protocol.PICL
{
    public static class AeppConstants
    {
        public const string ZONE_SHAPE_RECTANGLE = "Rectangle";
        public const string ZONE_SHAPE_CIRCLE = "Oval";
        public const int APAC_RELEASE_BUILD = 105136;
        public const int ALL_JOBS_GROUP_SUPPORT_BUILD = 106434;
    }
}
