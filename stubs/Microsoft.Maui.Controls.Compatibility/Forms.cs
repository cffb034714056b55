// Stand-in for the Microsoft.Maui.Controls.Compatibility package (not served here), written from its
// callers.

namespace Microsoft.Maui.Controls.Compatibility;

public static class Forms
{
    /// <summary>
    /// Raised when a compatibility renderer has made the native view of an element. No compatibility
    /// renderer is used here, so it is not raised.
    /// </summary>
    public static event EventHandler<ViewInitializedEventArgs>? ViewInitialized;
}
