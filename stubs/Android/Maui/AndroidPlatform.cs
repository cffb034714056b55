// Stand-in for MAUI's Android-only members of Microsoft.Maui.ApplicationModel.Platform (AppContext, CurrentActivity,
// OnRequestPermissionsResult, OnResume), offered on Platform itself as C# 14 static extension members, so that
// lines such as Microsoft.Maui.ApplicationModel.Platform.AppContext compile where Microsoft.Maui.ApplicationModel is
// in scope (the MAUI global usings).
namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidPlatform
    {
        static Android.App.Activity s_currentActivity;

        internal static void SetCurrentActivity(Android.App.Activity activity) => s_currentActivity = activity;

        extension(Platform)
        {
            public static Android.Content.Context AppContext => Android.App.Application.Context;

            public static Android.App.Activity CurrentActivity => s_currentActivity;

            public static void Init(Android.App.Application application)
            {
            }

            public static void OnResume(Android.App.Activity activity)
            {
                if (activity != null)
                    s_currentActivity = activity;
            }

            public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
            {
            }
        }
    }
}
