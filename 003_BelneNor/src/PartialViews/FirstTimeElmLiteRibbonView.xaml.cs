using CommunityToolkit.Maui.Converters;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.PartialViews;

/// <summary>
/// The same halo overlay as the ribbon-buttons view, but with ribbon messages. In portrait, the
/// grid here stays inside the view instead of extending left of it.
/// </summary>
public class FirstTimeElmLiteRibbonView : AbsoluteLayout
{
    #region Fields

    private Path _blueHalo;

    #endregion


    #region Events

    /// <summary>
    /// Raised only when the "Got it" label is tapped. The subscriber handles dismissal.
    /// </summary>
    public event EventHandler? AddGotItButtonTappedEvent;

    #endregion

    #region Constructors

    public FirstTimeElmLiteRibbonView(double xLeft, double yBottom, double widthOrHeight)
    {
        LayoutElements(xLeft, yBottom, widthOrHeight);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Call this before re-running LayoutElements. Each pass appends a new halo and a new grid.
    /// </summary>
    public void ClearElements()
    {
        Children.Clear();
    }

    /// <summary>
    /// The third argument is the width in portrait and the height in tablet landscape. The choice
    /// is re-evaluated on each call, and the bounds only take effect when the parent is an
    /// AbsoluteLayout.
    /// </summary>
    public void LayoutElements(double xLeft, double yBottom, double widthOrHeight)
    {
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            LayoutElementsForTabletLandscape(xLeft, yBottom, widthOrHeight);
        }
        else
        {
            LayoutElementsForPortrait(xLeft, yBottom, widthOrHeight);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The view is width x width/2. For example, width 200 gives a radius 100 circle centered at
    /// (100,100), and clipping shows only its top half.
    /// </summary>
    private void LayoutElementsForPortrait(double xLeft, double yBottom, double width)
    {
        double halfWidth = width / 2.0;

        // Set the Width and Height properties of the absolute layout.
        WidthRequest = width;
        HeightRequest = halfWidth;
        // Without clipping, the lower half of the circle would render below yBottom.
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;

        var geometry = new EllipseGeometry(new Point(width / 2.0, halfWidth), width / 2.0, width / 2.0);

        _blueHalo = new Path { Data = geometry, Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]), Opacity = 0.6 } ;

        // Layout the Path.
        SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        // The height is AutoSize, so the Path takes the full circle's height. The view's clipping
        // trims it.
        SetLayoutBounds(_blueHalo, new Rect(0, 0, 1, AbsoluteLayout.AutoSize));
        Children.Add(_blueHalo);

        // Create and add the Grid containing the Labels.
        var grid = new Grid() { RowSpacing = 1, RowDefinitions = 
            new RowDefinitionCollection 
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            }
        };
        Children.Add(grid);

        SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        // The grid fills exactly the half-disc box, xLeft to xLeft + width, so the labels never
        // pass the halo's left edge.
        SetLayoutBounds(grid, new Rect(0, 0, 1, 1));

        // Add the "Got It" label.
        var topLabel = new Label() 
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent,
        };
        grid.Children.Add(topLabel) ;
        Grid.SetRow(topLabel, 0);

        // Only the "Got it" label responds to taps.
        topLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
            AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty)) 
        });

        // Add the label with the directions.
        var bottomLabel = new Label()
        {
            Text = DeviceInfo.Idiom == DeviceIdiom.Phone ? "FirstTimeElmLiteRibbonPhoneView_Message".Localize() 
                : "FirstTimeElmLiteRibbonTabletView_Message".Localize(),  
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            Margin = new Thickness(5, 5),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent,
        };
        grid.Children.Add(bottomLabel);
        Grid.SetRow(bottomLabel, 1);

        // Layout the main view.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // Anchored so the bottom edge of the half disc sits on yBottom.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(xLeft, yBottom - halfWidth, width, halfWidth));
    }

    /// <summary>
    /// The view is height/2 wide. For example, height 300 gives 150x300, and the radius 150 circle
    /// centered at (0,150) shows its right half inside the view.
    /// </summary>
    private void LayoutElementsForTabletLandscape(double xLeft, double yBottom, double height)
    {
        double halfHeight = height / 2.0;

        // Set the Width and Height properties of the absolute layout.
        WidthRequest = halfHeight;
        HeightRequest = height;
        // Clipping is off, so the left half of the circle still draws, left of xLeft.
        IsClippedToBounds = false;
        BackgroundColor = Colors.Transparent;

        var geometry = new EllipseGeometry(new Point(0, height / 2.0), height / 2.0, height / 2.0);

        _blueHalo = new Path { Data = geometry, Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]), Opacity = 0.6 };

        // Layout the Path.
        SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.All);
        SetLayoutBounds(_blueHalo, new Rect(0, 0, 1, 1));
        Children.Add(_blueHalo);

        var grid = new Grid() { RowSpacing = 5, RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            }
        };
        Children.Add(grid);

        SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        // Both grid rows are star-sized, so the directions and "Got it" split the height evenly,
        // minus the 5 spacing.
        SetLayoutBounds(grid, new Rect(0, 0, 1, 1));

        // Add the label with the directions.
        var topLabel = new Label()
        {
            Text = "FirstTimeElmLiteRibbonTabletView_Message".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = height,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            Margin = new Thickness(20, 0),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent,
        };
        grid.Children.Add(topLabel);
        Grid.SetRow(topLabel, 0);

        // Add the "Got It" label.
        var bottomLabel = new Label()
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = height,
            HeightRequest = 48,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Start,
            BackgroundColor = Colors.Transparent,
        };
        grid.Children.Add(bottomLabel);
        Grid.SetRow(bottomLabel, 1);

        bottomLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty))
        });

        // Layout the main view.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // The bottom edge is at yBottom and the left edge at xLeft, which is the circle's center
        // line.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(xLeft, yBottom - height, halfHeight, height));
    }

    #endregion
}
