/*
 * Defines a layout view that carries bindable border-style settings: dashed or hashed, dash
 * length, dash width and border colour. The class holds these settings and its own sizing rule,
 * and does no drawing itself. Each property is a thin CLR wrapper over its BindableProperty, so
 * bindings, styles and code all share one stored value.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PE.LabelEditor.Mobile
{
    public class DashingFrame : View
    {
        /// <summary>
        /// All five properties default to two-way binding, so a value changed on the control is
        /// pushed back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsDashedProperty =
          BindableProperty.Create(nameof(IsDashed), typeof(bool), typeof(DashingFrame), true,
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Dashed starts on and hashed starts off, and nothing here makes them exclusive, so both
        /// can be true at once.
        /// </summary>
        public static readonly BindableProperty IsHashedProperty =
            BindableProperty.Create(nameof(IsHashed), typeof(bool), typeof(DashingFrame), false,
              defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Length and width both default to 1, and no validation callback is given, so zero or
        /// negative values are stored as set.
        /// </summary>
        public static readonly BindableProperty DashLengthProperty =
            BindableProperty.Create(nameof(DashLength), typeof(float), typeof(DashingFrame), 1f,
              defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty DashWidthProperty =
            BindableProperty.Create(nameof(DashWidth), typeof(float), typeof(DashingFrame), 1f,
              defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DashingFrame), Colors.Black,
              defaultBindingMode: BindingMode.TwoWay);

        public bool IsDashed
        {
            get { return (bool)GetValue(IsDashedProperty); }
            set { SetValue(IsDashedProperty, value); }
        }

        public bool IsHashed
        {
            get { return (bool)GetValue(IsHashedProperty); }
            set { SetValue(IsHashedProperty, value); }
        }

        public float DashLength
        {
            get { return (float)GetValue(DashLengthProperty); }
            set { SetValue(DashLengthProperty, value); }
        }

        public float DashWidth
        {
            get { return (float)GetValue(DashWidthProperty); }
            set { SetValue(DashWidthProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Claims the whole of the space offered in each direction, so the view fills its parent,
        /// and an unbounded constraint is passed through unchanged as the desired size.
        /// </summary>
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            DesiredSize = new Size(widthConstraint, heightConstraint);
            return DesiredSize;
        }
    }
}
