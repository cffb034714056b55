using CommunityToolkit.Maui.Converters;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.PartialViews;

/// <summary>
/// Coaching overlay that puts a translucent half-disc halo beside the ribbon buttons, with
/// localized directions and a "Got it" label. The layout depends on the device idiom and the
/// orientation at the moment it is built.
/// </summary>
public class FirstTimeElmLiteRibbonButtonsView : AbsoluteLayout
{
    #region Fields

    private Path _blueHalo;

    #endregion


    #region Events

    /// <summary>
    /// Raised only when the "Got it" label is tapped. The view never removes itself, so the
    /// subscriber is expected to dismiss it.
    /// </summary>
    public event EventHandler? AddGotItButtonTappedEvent;

    #endregion

    #region Constructors

    /// <summary>
    /// The third argument is the width in portrait and the height in tablet landscape. See
    /// LayoutElements.
    /// </summary>
    public FirstTimeElmLiteRibbonButtonsView(double xLeft, double yBottom, double width)
    {
        LayoutElements(xLeft, yBottom, width);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Removes the halo, the grid and their tap handler. Call this before LayoutElements again,
    /// because every layout pass adds new children without removing the old ones.
    /// </summary>
    public void ClearElements()
    {
        Children.Clear();
    }

    /// <summary>
    /// Idiom and orientation are read each time this runs. After a rotation, clear the view and
    /// call this again to switch layouts. The bounds set here only take effect when the parent is
    /// an AbsoluteLayout.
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
    /// Lays out a half disc that rises from yBottom. For example, width 200 gives a 200x100 view,
    /// and the circle has radius 100 centered at (100,100), so only its top half shows.
    /// </summary>
    private void LayoutElementsForPortrait(double xLeft, double yBottom, double width)
    {
        double halfWidth = width / 2.0;

        // Set the Width and Height properties of the absolute layout.
        WidthRequest = width;
        HeightRequest = halfWidth;
        // Clipping is what cuts the full circle down to its upper half. Without it, the lower half
        // would spill below yBottom.
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;

        var geometry = new EllipseGeometry(new Point(width / 2.0, halfWidth), width / 2.0, width / 2.0);

        _blueHalo = new Path { Data = geometry, Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]), Opacity = 0.6 } ;

        // Layout the Path.
        SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        // The width is proportional, but the height is AutoSize, so the Path sizes to its
        // geometry. That geometry always spans the full circle, taller than the view.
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

        SetLayoutFlags(grid, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
        // X and width are absolute and can go past the left edge: x = -xLeft, width = width +
        // xLeft. For example, with xLeft 30 and width 200, the grid runs from screen x 0 to the
        // halo's right edge, 230 wide, giving the text more room. Clipping still trims anything
        // outside the view.
        SetLayoutBounds(grid, new Rect(-xLeft, 0, width + xLeft, 1));

        // Add the "Got It" label.
        var topLabel = new Label() 
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent,
        };
        grid.Children.Add(topLabel) ;
        Grid.SetRow(topLabel, 0);

        // The tap target is only this label, not the halo or the directions.
        topLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
            AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty)) 
        });

        // Add the label with the directions.
        var bottomLabel = new Label()
        {
            Text = DeviceInfo.Idiom == DeviceIdiom.Phone ? "FirstTimeElmLiteRibbonButtonsPhoneView_Message".Localize() 
                : "FirstTimeElmLiteRibbonButtonsTabletView_Message".Localize(),  
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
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
        // The top edge sits halfWidth above yBottom, so the view's bottom lines up with yBottom.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(xLeft, yBottom - halfWidth, width, halfWidth));
    }

    /// <summary>
    /// Lays out a half disc that opens to the right. For example, height 300 gives a 150x300 view,
    /// and the circle has radius 150 centered at (0,150), so only its right half lies inside the
    /// view.
    /// </summary>
    private void LayoutElementsForTabletLandscape(double xLeft, double yBottom, double height)
    {
        double halfHeight = height / 2.0;

        // Set the Width and Height properties of the absolute layout.
        WidthRequest = halfHeight;
        HeightRequest = height;
        // Clipping is off here, so the left half of the circle can draw left of xLeft.
        IsClippedToBounds = false;
        BackgroundColor = Colors.Transparent;

        var geometry = new EllipseGeometry(new Point(0, height / 2.0), height / 2.0, height / 2.0);

        _blueHalo = new Path { Data = geometry, Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]), Opacity = 0.6 };

        // Layout the Path.
        SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.All);
        // The Path fills the view, but its geometry is absolute, so the circle keeps its radius of
        // height/2 whatever size the Path has.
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
        // The grid is only halfHeight wide, while each label requests the full height as its width
        // and is centered. Text can therefore extend outside the view, which clipping does not
        // stop here.
        SetLayoutBounds(grid, new Rect(0, 0, 1, 1));

        // Add the label with the directions.
        var topLabel = new Label()
        {
            Text = "FirstTimeElmLiteRibbonButtonsTabletView_Message".Localize(),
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
        // The view spans from yBottom - height up to yBottom, and it is halfHeight wide starting
        // at xLeft.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(xLeft, yBottom - height, halfHeight, height));
    }

    #endregion
}
