using BelneNor.BaseClasses;

namespace BelneNor.PartialViews;

/// <summary>
/// Provides base functionality for property view child views.
/// </summary>
public abstract class PropertyViewChildView : ContentView
{
    /// <summary>
    /// Occurs when the view returns to its parent view.
    /// </summary>
    public event EventHandler? ReturnToParentView;

    /// <summary>
    /// Raises the <see cref="ReturnToParentView"/> event to signal a return to the parent view.
    /// </summary>
    protected void InvokeReturnToParentView()
    {
        // The null-conditional call makes raising safe when no parent has subscribed; subscribers
        // receive this view as sender.
        this.ReturnToParentView?.Invoke(this, EventArgs.Empty);
    }
}
