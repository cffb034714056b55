/*
 * Defines a settings row control with an up button, a down button and a label, exposing each one's
 * visibility, command and automation id as bindable properties. The class holds no state of its
 * own: every property reads and writes through the bindable property system, so bindings, styles
 * and setters all share one stored value. The constructor only builds the view's declared content.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Templates
{
    public partial class SettingsUpDownTextEntryView : SettingsViewBase
    {

        #region Bindable Properties
        /// <summary>
        /// Defaults to true, so the up button counts as visible until a binding or setter turns it
        /// off. TwoWay is the default binding mode, so a plain binding on this property also writes
        /// changes back to its source.
        /// </summary>
        public static readonly BindableProperty IsUpButtonVisibleProperty = BindableProperty.Create(
            nameof(IsUpButtonVisible),
            typeof(bool),
            typeof(SettingsUpDownTextEntryView),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The cast in the getter cannot fail, because the property is typed bool and starts at
        /// true, so GetValue never returns null here.
        /// </summary>
        public bool IsUpButtonVisible
        {
            get => (bool)GetValue(IsUpButtonVisibleProperty);
            set => SetValue(IsUpButtonVisibleProperty, value);
        }

        /// <summary>
        /// No default value is given, so the command stays null until something binds or assigns
        /// it.
        /// </summary>
        public static readonly BindableProperty UpTappedCommandProperty = BindableProperty.Create(
            nameof(UpTappedCommand),
            typeof(ICommand),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.TwoWay);

        public ICommand UpTappedCommand
        {
            get => (ICommand)GetValue(UpTappedCommandProperty);
            set => SetValue(UpTappedCommandProperty, value);
        }

        /// <summary>
        /// Starts as null until set, like the other automation id properties here.
        /// </summary>
        public static readonly BindableProperty UpAutomationIdProperty = BindableProperty.Create(
            nameof(UpAutomationId),
            typeof(string),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.TwoWay);

        public string UpAutomationId
        {
            get => (string)GetValue(UpAutomationIdProperty);
            set => SetValue(UpAutomationIdProperty, value);
        }

        /// <summary>
        /// Mirrors the up button's visibility property: it defaults to true and binds TwoWay by
        /// default.
        /// </summary>
        public static readonly BindableProperty IsDownButtonVisibleProperty = BindableProperty.Create(
            nameof(IsDownButtonVisible),
            typeof(bool),
            typeof(SettingsUpDownTextEntryView),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay);

        public bool IsDownButtonVisible
        {
            get => (bool)GetValue(IsDownButtonVisibleProperty);
            set => SetValue(IsDownButtonVisibleProperty, value);
        }

        /// <summary>
        /// Mirrors the up command property: it is null until set and binds TwoWay by default.
        /// </summary>
        public static readonly BindableProperty DownTappedCommandProperty = BindableProperty.Create(
            nameof(DownTappedCommand),
            typeof(ICommand),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.TwoWay);

        public ICommand DownTappedCommand
        {
            get => (ICommand)GetValue(DownTappedCommandProperty);
            set => SetValue(DownTappedCommandProperty, value);
        }

        public static readonly BindableProperty DownAutomationIdProperty = BindableProperty.Create(
            nameof(DownAutomationId),
            typeof(string),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.TwoWay);

        public string DownAutomationId
        {
            get => (string)GetValue(DownAutomationIdProperty);
            set => SetValue(DownAutomationIdProperty, value);
        }

        /// <summary>
        /// Like the button commands, this has no default and stays null until bound or assigned.
        /// </summary>
        public static readonly BindableProperty LabelTappedCommandProperty = BindableProperty.Create(
            nameof(LabelTappedCommand),
            typeof(ICommand),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.TwoWay);

        public ICommand LabelTappedCommand
        {
            get => (ICommand)GetValue(LabelTappedCommandProperty);
            set => SetValue(LabelTappedCommandProperty, value);
        }

        /// <summary>
        /// Unlike every other property in this class, this one defaults to OneWay, so values flow
        /// only from the binding source into the view.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(
            nameof(LabelText),
            typeof(string),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.OneWay);

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public static readonly BindableProperty LabelAutomationIdProperty = BindableProperty.Create(
            nameof(LabelAutomationId),
            typeof(string),
            typeof(SettingsUpDownTextEntryView),
            defaultBindingMode: BindingMode.TwoWay);

        public string LabelAutomationId
        {
            get => (string)GetValue(LabelAutomationIdProperty);
            set => SetValue(LabelAutomationIdProperty, value);
        }
        #endregion

        /// <summary>
        /// InitializeComponent builds the content declared in the partial class's markup, so child
        /// elements do not exist until it has run.
        /// </summary>
        public SettingsUpDownTextEntryView()
        {
            InitializeComponent();
        }
    }
}
