// Stand-in for Google Play services' Android.Gms.Common.Apis.CommonStatusCodes.
namespace Android.Gms.Common.Apis
{
    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
        public const int InternalError = 8;
    }
}
