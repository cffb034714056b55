// Stand-in for Mono.Android's Android.Resource (the framework's resource ids).
namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}
