// Stand-in for MAUI's Android IntermediateActivity: the activity through which MAUI's Android build starts another
// activity for a result (the system's document and photo pickers) and awaits its answer. It starts that activity for a
// result as any activity here does (the stand-in user answers, Android.StandIn.AndroidHost), and the answer comes back
// to its OnActivityResult: the result's data, or a cancelled task when the user backed out.
namespace Microsoft.Maui.ApplicationModel
{
    sealed class IntermediateActivity : Android.App.Activity
    {
        readonly TaskCompletionSource<Android.Content.Intent> _result = new TaskCompletionSource<Android.Content.Intent>();

        public static Task<Android.Content.Intent> StartAsync(Android.Content.Intent intent, int requestCode)
        {
            var activity = new IntermediateActivity();
            activity.StartActivityForResult(intent, requestCode);
            return activity._result.Task;
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            if (resultCode == Android.App.Result.Ok && data?.Data != null)
                _result.TrySetResult(data);
            else
                _result.TrySetCanceled();
        }
    }
}
