// Stand-in for the Microsoft.Maui.Controls.Compatibility package (not served here), written from its
// callers.

namespace Microsoft.Maui.Controls.Compatibility;

/// <summary>
/// An element and the native view made for it.
/// </summary>
public class ViewInitializedEventArgs : EventArgs
{
    public ViewInitializedEventArgs(VisualElement view, global::Android.Views.View nativeView)
    {
        View = view;
        NativeView = nativeView;
    }

    public VisualElement View { get; }

    public global::Android.Views.View NativeView { get; }
}
