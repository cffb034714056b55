/*
 * Defines a settings row template that exposes its detail text and that text's width, line
 * breaking, margin and automation id as bindable properties, so XAML can set or bind them. Each
 * value lives in the bindable-property store, and each CLR property only reads or writes that
 * store. The constructor loads the accompanying XAML.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Templates
{
    public partial class SettingsDetailTextView : SettingsViewBase
    {
        #region Bindable Properties

        /// <summary>
        /// Defaults to null; the registered name must match the CLR property name for XAML bindings
        /// to resolve it.
        /// </summary>
        public static readonly BindableProperty DetailTextProperty =
            BindableProperty.Create("DetailText", typeof(string), typeof(SettingsDetailTextView), null);

        public string DetailText
        {
            get { return (string)GetValue(DetailTextProperty); }
            set { SetValue(DetailTextProperty, value); }
        }

        /// <summary>
        /// Typed as int with a default of 100; the default must be an int, or Create rejects it.
        /// </summary>
        public static readonly BindableProperty DetailTextWidthRequestProperty =
            BindableProperty.Create("DetailTextWidthRequest", typeof(int), typeof(SettingsDetailTextView), 100);

        public int DetailTextWidthRequest
        {
            get { return (int)GetValue(DetailTextWidthRequestProperty); }
            set { SetValue(DetailTextWidthRequestProperty, value); }
        }

        /// <summary>
        /// Defaults to WordWrap, so long detail text wraps unless another mode is set.
        /// </summary>
        public static readonly BindableProperty LineBreakProperty =
            BindableProperty.Create("LineBreak", typeof(LineBreakMode), typeof(SettingsDetailTextView), defaultValue: LineBreakMode.WordWrap);

        public LineBreakMode LineBreak
        {
            get { return (LineBreakMode)GetValue(LineBreakProperty); }
            set { SetValue(LineBreakProperty, value); }
        }

        /// <summary>
        /// default(Thickness) is zero on all four sides.
        /// </summary>
        public static readonly BindableProperty DetailTextMarginProperty =
            BindableProperty.Create("DetailTextMargin", typeof(Thickness), typeof(SettingsDetailTextView), default(Thickness));

        public Thickness DetailTextMargin
        {
            get { return (Thickness)GetValue(DetailTextMarginProperty); }
            set { SetValue(DetailTextMarginProperty, value); }
        }

        public static readonly BindableProperty DetailTextAutomationIdProperty =
            BindableProperty.Create("DetailTextAutomationId", typeof(string), typeof(SettingsDetailTextView), null);

        public string DetailTextAutomationId
        {
            get { return (string)GetValue(DetailTextAutomationIdProperty); }
            set { SetValue(DetailTextAutomationIdProperty, value); }
        }

        #endregion

        /// <summary>
        /// InitializeComponent builds the XAML-defined children, so they exist only after it runs.
        /// </summary>
        public SettingsDetailTextView()
        {
            InitializeComponent();
        }
    }
}
