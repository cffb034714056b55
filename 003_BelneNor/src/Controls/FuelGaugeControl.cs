/*
 * Draws a horizontal fill bar whose width is a percentage of the control's own width, using a
 * single BoxView child. The control acts as its own layout manager, so the framework's measure and
 * arrange passes reach this code and size the bar from PercentFull. Changing PercentFull
 * re-arranges the bar at once, and a change to FillColor is copied onto the BoxView.
 */
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Controls
{
    public class FuelGaugeControl : Layout, ILayoutManager
    {
        /// <summary>
        /// The type is a nullable int, and a null value stops both Measure and LayoutContent from
        /// sizing the bar.
        /// </summary>
        public static readonly BindableProperty PercentFullProperty =
            BindableProperty.Create(
                propertyName: "PercentFull",
                returnType: typeof(int?),
                declaringType: typeof(FuelGaugeControl),
                defaultValue: 0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnPercentFullChanged);

        public int? PercentFull
        {
            get => (int?)GetValue(PercentFullProperty);
            set
            {
                SetValue(PercentFullProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(
                propertyName: "FillColor",
                returnType: typeof(Microsoft.Maui.Graphics.Color),
                declaringType: typeof(FuelGaugeControl),
                defaultValue: Colors.Black,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnFillColorChanged);
        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set
            {
                ((BoxView)Children[0]).Color = value;
                SetValue(FillColorProperty, value);
            }
        }

        public FuelGaugeControl()
        {
            // Every other member reaches the bar as Children[0], so this child must be added first
            // and remain the only one.
            this.Children.Add(new BoxView());
        }

        public Size Measure(double widthConstraint, double heightConstraint)
        {
            if ((widthConstraint > 0) && (PercentFull is not null))
            {
                // The fill width comes from the current Width, not the constraint. For example, a
                // width of 200 at 45 percent gives 200 * 45 / 100 = 90.
                var calculatedWidth = (Width * (int)PercentFull!) / 100;
                Children[0].Measure(calculatedWidth, heightConstraint);
                // The gauge claims the whole available area whatever the percentage, and only the
                // child is narrowed.
                return new Size(widthConstraint, heightConstraint);
            }
            else
            {
                // Without a positive width or a percentage, the gauge reports an empty size and
                // leaves the fill unmeasured.
                return Size.Zero;
            }
        }

        public Size ArrangeChildren(Rect bounds)
        {
            LayoutContent();
            return bounds.Size;
        }
        private void LayoutContent()
        {
            // Width stays at -1 until the control has been laid out, so nothing is arranged before
            // a real size is known.
            if (Width > -1)
            {
                if (PercentFull is not null)
                {
                    var calculatedWidth = (Width * (int)PercentFull!) / 100;
                    // The bar is anchored at the left edge and takes the full height of the
                    // control.
                    Children[0].Arrange(new Rect(0, 0, calculatedWidth, Height));
                }
            }
        }
        private static void OnPercentFullChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((FuelGaugeControl)bindable).LayoutContent();
        }

        private static void OnFillColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((BoxView)((FuelGaugeControl)bindable).Children[0]).Color = (Color)newvalue;
        }

        protected override ILayoutManager CreateLayoutManager()
        {
            // Returning itself routes the layout passes to Measure and ArrangeChildren above.
            return this;
        }
    }
}
