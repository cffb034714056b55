/*
 * Builds a translucent halo overlay that holds a localized message and a tappable "got it" label,
 * then places itself in its parent AbsoluteLayout so that its bottom edge sits at a given y
 * coordinate. The constructor lays the view out straight away. LayoutElements picks a phone or
 * tablet arrangement based on the device idiom. Tapping the got-it label raises
 * AddGotItButtonTappedEvent. Each layout call adds new children to the existing ones, so
 * ClearElements has to run before LayoutElements is called again, or the halo and labels are
 * duplicated.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using System;
using BelneNor.ExtensionMethods;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.PartialViews;

public class FirstTimeElmLiteInsertDrawerView : AbsoluteLayout
{
    //-------------------  private fields  -------------------
    
    private Path _blueHalo;
    
    //------------  public events below this line ------------
    
    public event EventHandler AddGotItButtonTappedEvent;

    //-------------------  constructors ----------------------
    
    public FirstTimeElmLiteInsertDrawerView(double xLeft, double yBottom, double width)
    {
        LayoutElements(xLeft, yBottom, width);    
    }

    //----------  public callable methods below this line ----
    
    public void ClearElements()
    {
        // Removes only the halo, the grid and the labels; the size and the parent layout bounds
        // that were last set on this view stay in place.
        Children.Clear();
    }
    
    /// <summary>
    /// Both branches set this view's size, add its children, and position it in absolute
    /// device-independent units from the given left edge, bottom edge and width.
    /// </summary>
    public void LayoutElements(double xLeft, double yBottom, double width)
    {
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            LayoutElementsForTablet(xLeft, yBottom, width);
        }
        else
        {
            LayoutElementsForPhone(xLeft, yBottom, width);
        }
    }
    
    //-------  private callable methods below this line ------
    
    private void LayoutElementsForPhone(double xLeft, double yBottom, double width)
    {
        // On phones the height is half the width, so width 300 gives a 300 by 150 view, which fits
        // the upper half of a circle with radius 150.
        var height = width / 2;
            
        WidthRequest = width;
        HeightRequest = height;
        // Clipping is needed because the circle's center sits on the bottom edge, and only its
        // upper half should show.
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;
            
        // The circle is centered at the bottom middle, (width / 2, height), with radius width / 2,
        // so its top touches y 0.
        var ellipseGeometry = new EllipseGeometry(new Point(width / 2, height), width / 2, width / 2);
            
        _blueHalo = new Path
        {
            Data = ellipseGeometry,
            Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]),
            Opacity = 0.6
        };
        
        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        // The halo is pinned at the origin and stretched to the view's width, while its height is
        // sized automatically from its geometry.
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(0, 0, 1, AutoSize));
            
        Children.Add(_blueHalo);

        // The star row takes whatever space the auto-sized message row leaves, so the
        // bottom-aligned got-it label sits just above the message.
        var grid = new Grid
        {
            RowSpacing = 1,
            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
            }
        };
            
        // Add grid to AbsoluteLayout
        Children.Add(grid);
        AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(grid, new Rect(0, 0, 1, 1));
            
        var gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent,
        };
            
        // Add Label to the top row (Row 0)
        grid.Children.Add(gotItLabel);
        Grid.SetRow(gotItLabel, 0);
            
        // The null-conditional invoke makes a tap harmless when nothing has subscribed.
        gotItLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty);
            })
        });
            
        var elmMessageLabel = new Label
        {
            Text = "FirstTimeElmLiteInsertDrawerView_Message".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            Margin = new Thickness(5,5),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent,
        };
            
        // Add Label to the bottom row (Row 1)
        grid.Children.Add(elmMessageLabel);
        Grid.SetRow(elmMessageLabel, 1);
            
            
        // Set AbsoluteLayout position
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // Converts the bottom edge to a top edge: with yBottom 600 and height 150, the view spans
        // y 450 to 600.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(xLeft, yBottom - height, width, height));
    }
    
    private void LayoutElementsForTablet(double xLeft, double yBottom, double width)
    {
        // On tablets the height is twice the width, so width 200 gives a 200 by 400 view.
        var height = width * 2;
            
        WidthRequest = width;
        HeightRequest = height;
        // Clipping is off so that this layout does not cut the halo at the view's right edge.
        IsClippedToBounds = false;
        BackgroundColor = Colors.Transparent;
            
        // The circle is centered at (width, width) with radius width; with width 200 it covers x 0
        // to 400 and y 0 to 400, so it fills the full height while its right half extends past the
        // 200-wide view.
        var ellipseGeometry = new EllipseGeometry(new Point(width, width), width, width);
            
        _blueHalo = new Path
        {
            Data = ellipseGeometry,
            Fill = new SolidColorBrush((Color)Application.Current.Resources["TabHighlightColor"]),
            Opacity = 0.6
        };
        
        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(0, 0, 1, 1));
            
        Children.Add(_blueHalo);

        // Two equal star rows split the height in half. The message is bottom-aligned in the top
        // half, and the got-it label is top-aligned in the bottom half, so the two meet near the
        // middle, 5 units apart.
        var grid = new Grid
        {
            RowSpacing = 5,
            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            }
        };
            
        // Add grid to AbsoluteLayout
        Children.Add(grid);
        AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(grid, new Rect(0, 0, 1, 1));
        
        var elmMessageLabel = new Label
        {
            Text = "FirstTimeElmLiteInsertDrawerView_Message".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            Margin = new Thickness(20,0),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent,
        };
            
        // Add Label to the top row (Row 0)
        grid.Children.Add(elmMessageLabel);
        Grid.SetRow(elmMessageLabel, 0);
            
        var gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = width,
            HeightRequest = 48,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Start,
            BackgroundColor = Colors.Transparent,
        };
            
        // Add Label to the bottom row (Row 1)
        grid.Children.Add(gotItLabel);
        Grid.SetRow(gotItLabel, 1);
            
        gotItLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty);
            })
        });
            
            
        // Set AbsoluteLayout position
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // Uses the same bottom-to-top conversion: width 200 and yBottom 800 put the top edge at
        // 400.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(xLeft, yBottom - height, width, height));
    }
}
