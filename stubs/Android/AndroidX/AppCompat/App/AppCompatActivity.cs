// Stand-in for AndroidX's AndroidX.AppCompat.App.AppCompatActivity.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
