/*
 * Shows a first-time coaching bubble: a tinted semicircular halo with a localized message and a
 * tappable "got it" label, placed by absolute layout so that its bottom edge sits at a given y.
 * The constructor calls LayoutElements, which picks a phone, tablet-portrait or tablet-landscape
 * layout from the device idiom and the orientation reported by the injected IDevice. Each branch
 * sets this view's own size, adds the halo, lays a two-row grid over the whole view, wires the
 * label's tap to AddGotItButtonTappedEvent, and finally sets this view's bounds within its parent
 * AbsoluteLayout. The branches only add children, so calling LayoutElements again without
 * ClearElements stacks a second set of children on the first.
 */
using SimpleInjector;
using SharedCommonUtilities;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

using BelneNor.ExtensionMethods;
using System.Windows.Input;

using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.PartialViews;

public class FirstTimeVoiceBubbleView : AbsoluteLayout
{
    /// <summary>
    /// Each layout branch replaces this with the halo path it just built; the path stays in
    /// Children until ClearElements.
    /// </summary>
    private Path _blueHalo;

    /// <summary>
    /// Raised with this view as sender and EventArgs.Empty whenever the "got it" label is tapped,
    /// in every layout branch.
    /// </summary>
    public event EventHandler AddGotItButtonTappedEvent;

    /// <summary>
    /// Layout runs during construction, so the orientation at that moment decides which branch
    /// builds the bubble.
    /// </summary>
    public FirstTimeVoiceBubbleView(double xLeft, double yBottom, double width)
    {
        LayoutElements(xLeft, yBottom, width);
    }

    /// <summary>
    /// Only children are removed; the size requests and the bounds set on this view by the last
    /// layout stay in place.
    /// </summary>
    public void ClearElements()
    {
        Children.Clear();
    }

    /// <summary>
    /// Lays out the voice coaching bubble for the current device and orientation
    /// </summary>
    public void LayoutElements(double xLeft, double yBottom, double width)
    {
        // Orientation comes from the IDevice service, while the idiom comes from MAUI's
        // DeviceInfo; every idiom other than Tablet, in either orientation, takes the phone path.
        bool isPortrait =
            Common.GetInstance<IDevice>().IsPortraitOrientation;
        if ((DeviceInfo.Idiom == DeviceIdiom.Tablet) && (isPortrait))
        {
            LayoutElementsForTabletPortrait(yBottom, width);
            return;
        }
        if ((DeviceInfo.Idiom == DeviceIdiom.Tablet) && (!isPortrait))
        {
            LayoutElementsForTabletLandscape(yBottom, width);
            return;
        }

        // Only the phone path uses xLeft; both tablet paths fix the left edge at -75.
        LayoutElementsForPhone(xLeft, yBottom, width);
    }

    private void LayoutElementsForPhone(double xLeft, double yBottom, double width)
    {
        // Height is half the width, e.g. width 400 gives height 200, so a circle of radius 200
        // centred at (200, 200) touches the top edge and both sides.
        double height = width / 2;

        //--NOTE: Tablet sets the size of the popup in all dimensions
        WidthRequest = width;
        HeightRequest = height;
        // Clipping cuts off the lower half of the circle below the view's height, leaving a
        // semicircle.
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;

        EllipseGeometry myEllipseGeometry = new EllipseGeometry
        {
            Center = new Point(width / 2, height),
            RadiusX = width / 2,
            RadiusY = width / 2
        };

        //--NOTE: Make the color of the blue halo the
        //--      same as the tab highlight color
        _blueHalo = new Path
        {
            Data = myEllipseGeometry,
            Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]),
            Opacity = 0.9,
        };
        // Proportional position (0, 0) pins the halo to the top-left corner and proportional width
        // 1.0 stretches it across the view, while its height is sized automatically.
        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(0, 0, 1.0, AbsoluteLayout.AutoSize));
        Children.Add(_blueHalo);

        // The star row takes whatever height the auto-sized "got it" row leaves, so the message
        // fills the space above the bottom label.
        Grid grid = new()
        {
            RowSpacing = 1,
            RowDefinitions =
            {
                new RowDefinition
                {
                    Height = GridLength.Star
                },
                new RowDefinition
                {
                    Height = GridLength.Auto
                }
            }
        };
        // The All flags make (0, 0, 1.0, 1.0) mean the whole view, so the grid overlays the halo
        // added before it.
        AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(grid, new Rect(0, 0, 1.0, 1.0));
        Children.Add(grid);

        // With width 400 the message requests 266.7 units, inside 70-unit side margins and 30 from
        // the top; a resource that is not a Style leaves Style null through the as cast.
        Label firstMessage = new Label
        {
            Text = "FirstTimeCoaching_VoiceBubble".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            FontSize = 14.0,
            WidthRequest = width / 1.5,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(70, 30, 70, 0),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };
        grid.Children.Add(firstMessage);
        Grid.SetRow(firstMessage, 0);

        // The label spans the full width with centred text, bottom-aligned 20 units above the
        // edge.
        Label gotIt = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextLabelFontSizeBoldStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0, 0, 0, 20)
        };
        grid.Children.Add(gotIt);
        Grid.SetRow(gotIt, 1);

        // The tap is bound to a label rather than a button, so it needs a gesture recognizer to
        // become interactive.
        TapGestureRecognizer gotItRecognizer = new TapGestureRecognizer();
        gotIt.GestureRecognizers.Add(gotItRecognizer);

        gotItRecognizer.Command = new Command(() =>
        {
            AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty);
        });

        // With no flags the rectangle is in absolute units: yBottom 600 and height 200 put the top
        // at 400, so the bottom edge lands exactly on yBottom.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(this,
            new Rect(xLeft, yBottom - height, width, height));
    }

    private void LayoutElementsForTabletPortrait(double yBottom, double width)
    {
        double widthDivisor;
        double messageSpanDivisor;
        double messageSpanMultiplier;
        double messageLeftMargin;
        // Narrower portrait tablets (width below 800) divide by 3, wider ones by 4; the message
        // divisor stays 3 in both cases, and only the right-margin factor and left margin change.
        if (width < 800)
        {
            widthDivisor = 3;
            messageSpanDivisor = 3;
            messageSpanMultiplier = 0.4;
            messageLeftMargin = 75;
        }
        else
        {
            widthDivisor = 4;
            messageSpanDivisor = 3;
            messageSpanMultiplier = 0.6;
            messageLeftMargin = 150;
        }

        // Width 768 gives height 256 and a circle of radius 256 centred at (256, 256), which
        // covers only x 0 to 512, so the halo sits at the left instead of spanning the width.
        double height = width / widthDivisor;

        //--NOTE: Tablet sets the size of the popup in all dimensions
        WidthRequest = width;
        HeightRequest = height;
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;

        // Unlike the phone path, centre and radius both use width / widthDivisor, so the
        // semicircle's radius equals the view height.
        EllipseGeometry myEllipseGeometry = new EllipseGeometry
        {
            Center = new Point(width / widthDivisor, height),
            RadiusX = width / widthDivisor,
            RadiusY = width / widthDivisor
        };

        //--NOTE: Make the color of the blue halo the
        //--      same as the tab highlight color
        _blueHalo = new Path
        {
            Data = myEllipseGeometry,
            Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]),
            Opacity = 0.9
        };
        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(0, 0, 1.0, AbsoluteLayout.AutoSize));
        Children.Add(_blueHalo);

        Grid grid = new()
        {
            RowSpacing = 1,
            RowDefinitions =
            {
                new RowDefinition
                {
                    Height = GridLength.Star
                },
                new RowDefinition
                {
                    Height = GridLength.Auto
                }
            }
        };
        AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(grid, new Rect(0, 0, 1.0, 1.0));
        Children.Add(grid);

        // At width 768 the message requests 256 units, with margins of 75 on the left and 307.2 on
        // the right; at width 1024 it requests 341.3, with margins of 150 and 614.4.
        Label firstMessage = new Label
        {
            Text = "FirstTimeCoaching_VoiceBubble".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = width / messageSpanDivisor,
            FontSize = 12.0,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(messageLeftMargin, 50, width * messageSpanMultiplier, 0),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };
        grid.Children.Add(firstMessage);
        Grid.SetRow(firstMessage, 0);


        // Left-aligned 200 units in and 25 above the bottom, so the label sits under the left-hand
        // halo rather than the centre.
        Label gotIt = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextLabelFontSizeBoldStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(200, 0, 0, 25)
        };
        grid.Children.Add(gotIt);
        Grid.SetRow(gotIt, 1);

        TapGestureRecognizer gotItRecognizer = new TapGestureRecognizer();
        gotIt.GestureRecognizers.Add(gotItRecognizer);

        gotItRecognizer.Command = new Command(() =>
        {
            AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty);
        });

        // The left edge is fixed at -75 regardless of any caller position, shifting the view 75
        // units left of its parent's origin; the top is still yBottom minus height.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(this,
            new Rect((-75), yBottom - height, width, height));
    }

    private void LayoutElementsForTabletLandscape(double yBottom, double width)
    {
        double widthDivisor;
        double messageSpanDivisor;
        double messageSpanMultiplier;
        double messageLeftMargin;
        // Landscape tablets below 1100 wide divide by 4, wider ones by 6: width 1024 gives height
        // 256, and width 1366 gives height 227.7.
        if (width < 1100)
        {
            widthDivisor = 4;
            messageSpanDivisor = 5;
            messageSpanMultiplier = 0.6;
            messageLeftMargin = 75;
        }
        else
        {
            widthDivisor = 6;
            messageSpanDivisor = 5;
            messageSpanMultiplier = 0.75;
            messageLeftMargin = 150;
        }

        // For width 1366 the halo radius is 227.7, centred at (227.7, 227.7), so its semicircle
        // spans only about a third of the width.
        double height = width / widthDivisor;

        //--NOTE: Tablet sets the size of the popup in all dimensions
        WidthRequest = width;
        HeightRequest = height;
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;

        EllipseGeometry myEllipseGeometry = new EllipseGeometry
        {
            Center = new Point(width / widthDivisor, height),
            RadiusX = width / widthDivisor,
            RadiusY = width / widthDivisor
        };

        //--NOTE: Make the color of the blue halo the
        //--      same as the tab highlight color
        _blueHalo = new Path
        {
            Data = myEllipseGeometry,
            Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]),
            Opacity = 0.9
        };
        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(0, 0, 1.0, AbsoluteLayout.AutoSize));
        Children.Add(_blueHalo);

        Grid grid = new()
        {
            RowSpacing = 1,
            RowDefinitions =
            {
                new RowDefinition
                {
                    Height = GridLength.Star
                },
                new RowDefinition
                {
                    Height = GridLength.Auto
                }
            }
        };
        AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(grid, new Rect(0, 0, 1.0, 1.0));
        Children.Add(grid);

        // At width 1024 the message requests 204.8 units with a right margin of 614.4; at width
        // 1366 it requests 273.2 with a right margin of 1024.5 and a left margin of 150.
        Label firstMessage = new Label
        {
            Text = "FirstTimeCoaching_VoiceBubble".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = width / messageSpanDivisor,
            FontSize = 12.0,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(messageLeftMargin, 50, width * messageSpanMultiplier, 0),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };
        grid.Children.Add(firstMessage);
        Grid.SetRow(firstMessage, 0);

        // Same placement as in portrait, except the bottom margin is 40, which lifts the label
        // higher inside the shorter landscape bubble.
        Label gotIt = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextLabelFontSizeBoldStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(200, 0, 0, 40)
        };
        grid.Children.Add(gotIt);
        Grid.SetRow(gotIt, 1);

        TapGestureRecognizer gotItRecognizer = new TapGestureRecognizer();
        gotIt.GestureRecognizers.Add(gotItRecognizer);

        gotItRecognizer.Command = new Command(() =>
        {
            AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty);
        });

        // As in portrait, the absolute bounds fix x at -75 and align the bottom edge with yBottom,
        // using the height derived from the landscape divisor.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(this,
            new Rect((-75), yBottom - height, width, height));
    }
}
