// Stand-in for the Microsoft.Maui.Controls.Compatibility package (not served here), written from its
// callers. It sits in Microsoft.Maui.Controls.Hosting, which the head's MauiProgram has in scope.

using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting;

public static class CompatibilityAppHostBuilderExtensions
{
    /// <summary>
    /// Nothing to register: no compatibility renderer of the package is used here.
    /// </summary>
    public static MauiAppBuilder UseMauiCompatibility(this MauiAppBuilder builder) => builder;
}
