/*
 * Colors an Entry's text red while it fails the IsValidIpAddress extension check and black
 * otherwise, checked again on each text change.
 */
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Behaviors;

class IpAddressValidationBehavior : Behavior<Entry>
{
    protected override void OnAttachedTo(Entry bindable)
    {
        base.OnAttachedTo(bindable);
        bindable.TextChanged += HandleTextChanged;
    }

    protected override void OnDetachingFrom(Entry bindable)
    {
        bindable.TextChanged -= HandleTextChanged;
        base.OnDetachingFrom(bindable);
    }

    /// <summary>
    /// Null text skips the check and shows black.
    /// </summary>
    void HandleTextChanged(object? sender, TextChangedEventArgs e)
    {
        ((Entry)sender!).TextColor = e.NewTextValue == null || e.NewTextValue.IsValidIpAddress() ? Colors.Black : Colors.Red;
    }
}
