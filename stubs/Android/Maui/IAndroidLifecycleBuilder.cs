// Stand-in for MAUI's Android-only Microsoft.Maui.LifecycleEvents.IAndroidLifecycleBuilder.
namespace Microsoft.Maui.LifecycleEvents
{
    public interface IAndroidLifecycleBuilder : ILifecycleBuilder
    {
    }
}
