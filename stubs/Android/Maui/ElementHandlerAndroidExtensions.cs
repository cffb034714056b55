// Stand-in for MAUI's Android-only handler members: a handler's Context (and IMauiContext.Context) is the Android
// context the app runs in. C# 14 extension members, reached as this.Context / MauiContext.Context.
namespace Microsoft.Maui
{
    public static class ElementHandlerAndroidExtensions
    {
        extension(IElementHandler handler)
        {
            public Android.Content.Context Context => Android.App.Application.Context;
        }

        extension(IMauiContext mauiContext)
        {
            public Android.Content.Context Context => Android.App.Application.Context;
        }
    }
}
