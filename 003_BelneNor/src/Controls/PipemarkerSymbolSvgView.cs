/*
 * Shows an SVG inside an embedded SkiaCanvasView as a tappable square that gets a highlight
 * background when selected. Two bindable properties push changes straight into the view. Setting
 * SvgImagePath passes the string to the canvas's SVGDrawable, and IsSelected switches the
 * background between an application resource color and transparent. The canvas ignores input, so
 * taps reach this view's own gesture recognizer, which raises TappedEvent.
 */
using Microsoft.Maui.Graphics;

namespace BelneNor.Controls
{
    public class PipemarkerSymbolSvgView : Microsoft.Maui.Controls.ContentView
    {
        /// <summary>
        /// Created in the constructor before any property value can be set, so the static change
        /// callbacks can always reach it.
        /// </summary>
        private readonly SkiaCanvasView _skiaCanvasView;

        /// <summary>
        /// Raised with EventArgs.Empty on every tap. The null check means a tap with no subscriber
        /// does nothing.
        /// </summary>
        public event EventHandler TappedEvent;

        /// <summary>
        /// The change callback runs only when the stored value actually changes, so assigning the
        /// same path again does not redraw.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty SvgImagePathProperty =
            Microsoft.Maui.Controls.BindableProperty.Create(
                nameof(SvgImagePath),
                typeof(string),
                typeof(PipemarkerSymbolSvgView),
                default(string),
                Microsoft.Maui.Controls.BindingMode.TwoWay,
                propertyChanged: OnSvgImagePathPropertyChanged);

        public string SvgImagePath
        {
            get => (string)GetValue(SvgImagePathProperty);
            set => SetValue(SvgImagePathProperty, value);
        }

        /// <summary>
        /// When true, the background reads the "ThumbnailHighlightColor" key from the application
        /// resources, so that key must exist there.
        /// </summary>
        public static readonly Microsoft.Maui.Controls.BindableProperty IsSelectedProperty =
            Microsoft.Maui.Controls.BindableProperty.Create(
                nameof(IsSelected),
                typeof(bool),
                typeof(PipemarkerSymbolSvgView),
                default(bool),
                Microsoft.Maui.Controls.BindingMode.TwoWay,
                propertyChanged: OnIsSelectedPropertyChanged);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public PipemarkerSymbolSvgView()
        {
            // Fixed at 100 by 100 and centered. InputTransparent lets taps fall through to the
            // recognizer added below.
            _skiaCanvasView = new SkiaCanvasView()
            {
                DoThrowExceptionOnError = false,
                InputTransparent = true,
                WidthRequest = 100,
                HeightRequest = 100,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center            
            };

            Content = _skiaCanvasView;

            // The command wraps OnSymbolTapped, so each recognized tap ends in TappedEvent.
            var layoutTapGestureRecognizer = new Microsoft.Maui.Controls.TapGestureRecognizer()
            {
                Command = new Microsoft.Maui.Controls.Command(OnSymbolTapped),
            };

            GestureRecognizers.Add(layoutTapGestureRecognizer);
        }

        private void OnSymbolTapped()
        {
            TappedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The new value goes to the canvas as given, including null when the path is cleared.
        /// </summary>
        private static void OnSvgImagePathPropertyChanged(Microsoft.Maui.Controls.BindableObject bindable,
            object oldValue, object newValue)
        {
            ((PipemarkerSymbolSvgView)bindable)._skiaCanvasView.SVGDrawable = (string)newValue;
        }

        private static void OnIsSelectedPropertyChanged(Microsoft.Maui.Controls.BindableObject bindable, 
            object oldValue, object newValue)
        {
            ((PipemarkerSymbolSvgView)bindable).BackgroundColor = ((bool)newValue) ?
                (Color)Microsoft.Maui.Controls.Application.Current.Resources["ThumbnailHighlightColor"] :
                Colors.Transparent;
        }
    }
}
