/*
 * Keeps an Editor to one line by undoing any edit whose new text contains Environment.NewLine.
 */
using System;
using Microsoft.Maui.Controls;

namespace BelneNor.Behaviors;

public class PreventNewlinesEditorBehavior : Behavior<Editor>
{
    protected override void OnAttachedTo(Editor editor)
    {
        base.OnAttachedTo(editor);
        editor.TextChanged += OnEditorTextChanged;
    }

    protected override void OnDetachingFrom(Editor editor)
    {
        editor.TextChanged -= OnEditorTextChanged;
        base.OnDetachingFrom(editor);
    }

    void OnEditorTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Restoring OldTextValue raises TextChanged again, and the revert stops there when the old
        // text had no newline.
        if (e.NewTextValue != null && e.NewTextValue.Contains(Environment.NewLine)) {
            ((Editor)sender!).Text = e.OldTextValue;
        }
    }
}
