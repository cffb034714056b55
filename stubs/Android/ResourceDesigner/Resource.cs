// Stand-in for the resource designer assembly (_Microsoft.Android.Resource.Designer) that the Android build
// generates: the base of each library's Resource class. The stand-in app has no Android resource ids.
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }
}
