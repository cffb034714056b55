using System;
using Microsoft.Maui.Controls;

namespace BelneNor.Behaviors;
#pragma warning disable CA1416 // This will work for all platforms except Tizen(which is out of our requirements)
/// <summary>
/// Base class used for all "Behaviors" processing for the app.
/// <para>It solves the problem incurred when a BindingContextChanged event is fired before the OnBindingContextChanged of the behavior is called. 
/// When this happens the BindingContext is null inside the OnBindingContextChanged inside of viewmodels.</para>
/// </summary>
/// <typeparam name="T">BindableObject type within type T</typeparam>
public class BehaviorBase<T> : Behavior<T> where T : BindableObject
{
    /// <summary>
    /// Hides the base AssociatedObject; it is set on attach and cleared on detach, so it is null
    /// outside that window.
    /// </summary>
    public new T? AssociatedObject { get; private set; }

    protected override void OnAttachedTo(T bindable)
    {
        base.OnAttachedTo(bindable);

        AssociatedObject = bindable;

        // Copies a context that already exists at attach time, since no change event will fire for
        // it.
        if (bindable.BindingContext != null) {
            BindingContext = bindable.BindingContext;
        }

        bindable.BindingContextChanged += OnBindingContextChanged;
    }

    protected override void OnDetachingFrom(T bindable)
    {
        base.OnDetachingFrom(bindable);

        bindable.BindingContextChanged -= OnBindingContextChanged;

        AssociatedObject = null;
    }

    void OnBindingContextChanged(object? sender, EventArgs e) => OnBindingContextChanged();

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Mirrors the attached object's context, so it needs AssociatedObject to be attached and
        // non-null.
        BindingContext = AssociatedObject!.BindingContext;
    }
}
