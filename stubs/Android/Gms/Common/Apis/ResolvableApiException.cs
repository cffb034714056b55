// Stand-in for Google Play services' Android.Gms.Common.Apis.ResolvableApiException: the resolution is the
// settings dialog; the stand-in user's answer (Android.StandIn.AndroidHost.UserAgrees) comes back through the
// activity's OnActivityResult, and agreeing turns location on.
namespace Android.Gms.Common.Apis
{
    public class ResolvableApiException : ApiException
    {
        public ResolvableApiException(string message) : base(CommonStatusCodes.ResolutionRequired, message)
        {
        }

        public void StartResolutionForResult(Android.App.Activity activity, int requestCode)
        {
            if (Android.StandIn.AndroidHost.UserAgrees)
                Android.StandIn.AndroidHost.LocationEnabled = true;
            activity.StartActivityForResult(new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings), requestCode);
        }
    }
}
