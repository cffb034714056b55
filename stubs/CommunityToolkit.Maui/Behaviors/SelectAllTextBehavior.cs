// Stand-in for CommunityToolkit.Maui (not served by any registry here): called members only.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>
/// Selects all text of the input view when it gets focus.
/// </summary>
public class SelectAllTextBehavior : Behavior<InputView>
{
    protected override void OnAttachedTo(InputView bindable)
    {
        base.OnAttachedTo(bindable);
        bindable.Focused += OnFocused;
    }

    protected override void OnDetachingFrom(InputView bindable)
    {
        bindable.Focused -= OnFocused;
        base.OnDetachingFrom(bindable);
    }

    static void OnFocused(object? sender, FocusEventArgs e)
    {
        if (sender is InputView view)
        {
            view.CursorPosition = 0;
            view.SelectionLength = view.Text?.Length ?? 0;
        }
    }
}
