/*
 * Draws a first-run hint beside a text editor area: a translucent half-disc holding a wrapped
 * message and a tappable "got it" label that raises AddGotItButtonTappedEvent. LayoutElements
 * chooses one of three builders from the device idiom and the orientation at the moment it is
 * called. Tablets in portrait and every non-tablet idiom put the half-disc below the editor, while
 * tablets in landscape put it to the editor's left. Each builder sizes the view, clips it so only
 * half of a full circle shows, and stacks the labels in a grid over the circle. It then sets the
 * view's own absolute bounds relative to editorAreaBounds, which take effect when the parent is an
 * AbsoluteLayout.
 */
using BelneNor.ExtensionMethods;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace BelneNor.PartialViews;

public class FirstTimeElmLiteLabelEditorAreaView : AbsoluteLayout
{
    /// <summary>
    /// Raised only by a tap on the "got it" label of whichever layout was built, with
    /// EventArgs.Empty as data.
    /// </summary>
    public event EventHandler AddGotItButtonTappedEvent;

    public FirstTimeElmLiteLabelEditorAreaView(Rect editorAreaBounds)
    {
        LayoutElements(editorAreaBounds);
    }

    /// <summary>
    /// Only removes children; the size, clipping and bounds set by a builder remain. Call it before
    /// laying out again, since each builder appends its own halo and grid.
    /// </summary>
    public void ClearElements()
    {
        Children.Clear();
    }

    public void LayoutElements(Rect editorAreaBounds)
    {
        // The choice is made once per call, so a later rotation changes nothing until
        // ClearElements and LayoutElements are called again.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
            {
                LayoutElementsForTabletPortrait(editorAreaBounds);
            }
            else
            {
                LayoutElementsForTabletLandscape(editorAreaBounds);
            }
        }
        else
        {
            // Every idiom other than tablet uses the phone arrangement, whatever the orientation.
            LayoutElementsForPhone(editorAreaBounds);
        }
    }

    private void LayoutElementsForTabletPortrait(Rect editorAreaBounds)
    {
        // The view is half as tall as it is wide, so it holds exactly the lower half of a circle
        // whose diameter is the editor width.
        var haloHeight = editorAreaBounds.Width/2;

        WidthRequest = editorAreaBounds.Width;
        HeightRequest = haloHeight;
        // Clipping hides the upper half of the circle, which is drawn around the view's top edge.
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;



        // A circle centred on the middle of the top edge with radius width/2. For example, width
        // 600 gives a 600x300 view with centre (300,0) and radius 300, whose lower half fills the
        // view exactly.
        var ellipse = new EllipseGeometry(new Point(editorAreaBounds.Width / 2, 0), editorAreaBounds.Width / 2, editorAreaBounds.Width / 2);

        // Create the Path object to draw the ellipse
        var blueHalo = new Path
        {
            Data = ellipse,
            Fill = new SolidColorBrush(((Color)Microsoft.Maui.Controls.Application.Current.Resources["TabHighlightColor"])),
            Opacity = 0.6
        };

        AbsoluteLayout.SetLayoutFlags(blueHalo, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
        // X, Y and width are proportional (0, 0, full width), while the height is AutoSize and
        // comes from the path's own measure.
        AbsoluteLayout.SetLayoutBounds(blueHalo, new Rect(0, 0, 1, AutoSize));
        Children.Add(blueHalo);



        // Both rows size to their content, so the message and the "got it" label sit together at
        // the top of the half-disc.
        var container = new Grid { RowSpacing = 1, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } } };
        Children.Add(container);

        AbsoluteLayout.SetLayoutFlags(container, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(container, new Rect(0, 0, 1, 1));

        // The horizontal margin of a quarter of the width on each side keeps the text within the
        // wider part of the curve; for example, width 600 leaves 300 for the text.
        var messageLabel = new Label
        {
            Text = "FirstTimeElmLiteEditorView_Message".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = editorAreaBounds.Width,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(editorAreaBounds.Width / 4, 10),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent

        };
        container.Children.Add(messageLabel);
        Grid.SetRow(messageLabel, 0);

        var gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = editorAreaBounds.Width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Start,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0, 0, 0, 30)
        };
        container.Children.Add(gotItLabel);
        Grid.SetRow(gotItLabel, 1);

        // The tap raises the event directly; without subscribers it has no effect.
        gotItLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() => { AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty); })
        });



        // With None flags, the following bounds are absolute units in the parent rather than
        // proportions.
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // Same left edge and width as the editor, 10 below its bottom, and half as tall as it is
        // wide.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(editorAreaBounds.Left, editorAreaBounds.Bottom + 10, editorAreaBounds.Width, haloHeight));
    }

    private void LayoutElementsForTabletLandscape(Rect editorAreaBounds)
    {
        // Landscape turns the shape sideways: the view is half as wide as the editor is tall, so
        // it holds the left half of a circle whose diameter is the editor height.
        WidthRequest = editorAreaBounds.Height / 2;
        HeightRequest = editorAreaBounds.Height;
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;

        // The circle is centred on the middle of the right edge with radius equal to the width.
        // For example, height 800 gives a 400x800 view with centre (400,400) and radius 400, whose
        // left half fills the view.
        var ellipse = new EllipseGeometry(new Point(WidthRequest, HeightRequest / 2), WidthRequest, WidthRequest);

        // Create the Path object to draw the ellipse
        var blueHalo = new Path
        {
            Data = ellipse,
            Fill = new SolidColorBrush(((Color)Microsoft.Maui.Controls.Application.Current.Resources["TabHighlightColor"])),
            Opacity = 0.6
        };

        AbsoluteLayout.SetLayoutFlags(blueHalo, AbsoluteLayoutFlags.All);
        // Unlike the portrait and phone paths, the path is stretched over the whole view with
        // all-proportional bounds.
        AbsoluteLayout.SetLayoutBounds(blueHalo, new Rect(0, 0, 1, 1));
        Children.Add(blueHalo);



        // Two equal star rows split the height. The message is aligned to its row's end and the
        // label to its row's start, so the pair meets at the vertical middle of the half-disc.
        var container = new Grid { RowSpacing = 1, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } } };
        Children.Add(container);
        AbsoluteLayout.SetLayoutFlags(container, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(container, new Rect(0, 0, 1, 1));

        var messageLabel = new Label
        {
            Text = "FirstTimeElmLiteEditorView_Message".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = editorAreaBounds.Width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.End,
            Margin = new Thickness(20, 0),
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent

        };
        container.Children.Add(messageLabel);
        Grid.SetRow(messageLabel, 0);

        var gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = editorAreaBounds.Width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Start,
            BackgroundColor = Colors.Transparent
        };
        container.Children.Add(gotItLabel);
        Grid.SetRow(gotItLabel, 1);

        gotItLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() => { AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty); })
        });


        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // Placed directly left of the editor, touching it: x is the editor's left minus the view
        // width, running from the editor's top for its full height.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(editorAreaBounds.Left - editorAreaBounds.Height / 2, editorAreaBounds.Y, editorAreaBounds.Height / 2, editorAreaBounds.Height));
    }

    private void LayoutElementsForPhone(Rect editorAreaBounds)
    {
        // Same geometry as tablet portrait: a lower half-disc under the editor, as tall as half
        // its width.
        var haloHeight = editorAreaBounds.Width / 2;

        WidthRequest = editorAreaBounds.Width;
        HeightRequest = haloHeight;
        IsClippedToBounds = true;
        BackgroundColor = Colors.Transparent;



        var ellipse = new EllipseGeometry(new Point(editorAreaBounds.Width / 2, 0), editorAreaBounds.Width / 2, editorAreaBounds.Width / 2);

        // Create the Path object to draw the ellipse
        var blueHalo = new Path
        {
            Data = ellipse,
            Fill = new SolidColorBrush(((Color)Microsoft.Maui.Controls.Application.Current.Resources["TabHighlightColor"])),
            Opacity = 0.6
        };

        AbsoluteLayout.SetLayoutFlags(blueHalo, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
        AbsoluteLayout.SetLayoutBounds(blueHalo, new Rect(0, 0, 1, AutoSize));
        Children.Add(blueHalo);



        // The message row takes the leftover height while the "got it" row sizes to its content,
        // which keeps that label at the bottom of the half-disc, 10 above the edge through its
        // margin.
        var container = new Grid { RowSpacing = 1, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } } };
        Children.Add(container);

        AbsoluteLayout.SetLayoutFlags(container, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(container, new Rect(0, 0, 1, 1));

        var messageLabel = new Label
        {
            Text = "FirstTimeElmLiteEditorView_Message".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = editorAreaBounds.Width,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = 10,
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent

        };
        container.Children.Add(messageLabel);
        Grid.SetRow(messageLabel, 0);

        var gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = editorAreaBounds.Width,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Start,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0,0,0,10)
        };
        container.Children.Add(gotItLabel);
        Grid.SetRow(gotItLabel, 1);

        gotItLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() => { AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty); })
        });


        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
        // Same placement as tablet portrait: the editor's left edge and width, 10 below its
        // bottom.
        AbsoluteLayout.SetLayoutBounds(this, new Rect(editorAreaBounds.Left, editorAreaBounds.Bottom + 10, editorAreaBounds.Width, haloHeight));
    }
}
