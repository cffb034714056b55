/*
 * Attaching looks up the event named by EventName on the view's runtime type and adds a handler
 * built from OnEvent; detaching removes it again. Changing EventName while attached moves the
 * handler from the old event to the new one. Only one handler delegate is held at a time, in
 * _eventHandler, and removal reuses that same delegate.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace BelneNor.Behaviors;

/// <summary>
/// Runs a command when the named event of the attached view is raised. The command gets the event's
/// arguments, or what the Converter makes of them when one is set.
/// </summary>
public class EventToCommandBehavior : BehaviorBase<View>
{
    public static readonly BindableProperty EventNameProperty = BindableProperty.Create(
    nameof(EventName),
    typeof(string),
    typeof(EventToCommandBehavior),
    null,
    propertyChanged: OnEventNameChanged);

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
    nameof(Command),
    typeof(ICommand),
    typeof(EventToCommandBehavior),
    null);

    /// <summary>
    /// The exact delegate added to the view's event, kept so removal passes the same instance; null
    /// while nothing is registered.
    /// </summary>
    private Delegate? _eventHandler;

    public string? EventName
    {
        get => (string?)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public IValueConverter? Converter { get; set; }

    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        RegisterEvent(EventName);
    }

    protected override void OnDetachingFrom(View bindable)
    {
        DeregisterEvent(EventName);
        base.OnDetachingFrom(bindable);
    }

    private void RegisterEvent(string? name)
    {
        if (string.IsNullOrWhiteSpace(name) || AssociatedObject == null) {
            return;
        }

        // A name the view's type lacks throws here, so a misspelt event name fails when the
        // behavior attaches rather than doing nothing.
        EventInfo eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name)
            ?? throw new ArgumentException($"EventToCommandBehavior: can't register the '{name}' event.");
        MethodInfo methodInfo = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent))!;
        // The delegate is bound to this instance and typed to the event's own handler type, which
        // AddEventHandler requires.
        _eventHandler = methodInfo.CreateDelegate(eventInfo.EventHandlerType!, this);
        eventInfo.AddEventHandler(AssociatedObject, _eventHandler);
    }

    private void DeregisterEvent(string? name)
    {
        // With nothing registered (no name, not attached, or already removed) this is a no-op.
        if (string.IsNullOrWhiteSpace(name) || _eventHandler == null || AssociatedObject == null) {
            return;
        }

        EventInfo eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name)
            ?? throw new ArgumentException($"EventToCommandBehavior: can't de-register the '{name}' event.");
        eventInfo.RemoveEventHandler(AssociatedObject, _eventHandler);
        // Cleared so a second deregistration does nothing.
        _eventHandler = null;
    }

    private void OnEvent(object? sender, object eventArgs)
    {
        if (Command == null) {
            return;
        }

        // The converter gets no parameter and the current culture; whatever it returns, null
        // included, is what the command receives.
        object? parameter = Converter != null
            ? Converter.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentCulture)
            : eventArgs;

        if (Command.CanExecute(parameter)) {
            Command.Execute(parameter);
        }
    }

    private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var behavior = (EventToCommandBehavior)bindable;
        // Before attachment the new name is only stored; OnAttachedTo registers it later.
        if (behavior.AssociatedObject == null) {
            return;
        }

        // Removal must come first: registering first would overwrite _eventHandler, so the old
        // event's handler could no longer be removed.
        behavior.DeregisterEvent((string?)oldValue);
        behavior.RegisterEvent((string?)newValue);
    }
}
