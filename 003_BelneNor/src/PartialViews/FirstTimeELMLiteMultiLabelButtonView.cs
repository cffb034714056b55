/*
 * Builds a first-run hint overlay on an absolute layout. It draws a translucent highlight disc, a
 * 48-unit icon button on a white disc at the given point, a wrapped message above the button and a
 * "got it" label between them. Tapping the button or the "got it" label runs the same command,
 * which raises AddGotItButtonTappedEvent. The constructor lays everything out once.
 * TranslateBlueHalo then animates the stored disc, so it depends on LayoutElements having run
 * first.
 */
using BelneNor.ExtensionMethods;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews;

public class FirstTimeELMLiteMultiLabelButtonView : AbsoluteLayout
{
    public event EventHandler AddGotItButtonTappedEvent;

    /// <summary>
    /// Kept as a field, unlike the other children, so TranslateBlueHalo can animate it after
    /// layout.
    /// </summary>
    private Frame _blueHalo;

    public FirstTimeELMLiteMultiLabelButtonView(double xPos, double yPos)
    {
        LayoutElements(xPos, yPos);
    }

    /// <summary>
    /// Removes the children only; _blueHalo still refers to the removed disc until LayoutElements
    /// runs again.
    /// </summary>
    public void ClearElements()
    {
        Children.Clear();
    }

    public void TranslateBlueHalo()
    {
        // Moves the disc by a translation offset of 353 in both axes over 500 ms, relative to its
        // layout position at (xPos-400, yPos-525), so it ends at (xPos-47, yPos-172).
        this._blueHalo.TranslateTo(353,353,500, Easing.Linear);
    }

    /// <summary>
    /// Appends five children on each call, so run ClearElements first when laying out again, or a
    /// second set stacks on top of the first.
    /// </summary>
    public void LayoutElements(double xPos, double yPos)
    {
        // The corner radius is half the 250 side (integer division gives exactly 125), which makes
        // the frame a circle; the white disc does the same with 48, giving 24.
        _blueHalo = new Frame
        {
            WidthRequest = 250,
            HeightRequest = 250,
            CornerRadius = (float)(250 / 2),
            BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["TabHighlightColor"],
            Opacity = 0.6,
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };

        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.None);
        // Absolute bounds place the disc 400 to the left of and 525 above the button point, not
        // centred on it.
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(xPos-400, yPos-525, 250, 250));

        var whiteHalo = new Frame
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = (float)(48 / 2),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["AppBarColor"],
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };
        AbsoluteLayout.SetLayoutFlags(whiteHalo, AbsoluteLayoutFlags.None);
        // Same bounds as the button below, so the white disc sits directly behind the icon.
        AbsoluteLayout.SetLayoutBounds(whiteHalo, new Rect(xPos, yPos, 48, 48));


        // The command ignores its parameter, so the button and the "got it" label trigger
        // identical behaviour.
        var addButton = new Button
        {
            WidthRequest = 48,
            HeightRequest = 48,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            ImageSource = "ic_multi_label_white.png",
            Padding = 0,
            Style = Microsoft.Maui.Controls.Application.Current.Resources["LightButtonDefaultStyle"] as Style,
            Command = new Command(AddNewMultiLabelIconTappedCommand),
            AutomationId = "FirstTimeAddLabelItemButton"
        };

        AbsoluteLayout.SetLayoutFlags(addButton, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(addButton, new Rect(xPos, yPos, 48, 48));

        var multiLabelText = new Label
        {
            Text = "FirstTimeElmLiteMultiLabelIconView_Message".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = 100,
            HeightRequest = 50,
            HorizontalTextAlignment = TextAlignment.Start,
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };

        AbsoluteLayout.SetLayoutFlags(multiLabelText, AbsoluteLayoutFlags.None);
        // With no proportional flags, the 170x100 bounds set the label's size in the layout
        // instead of its 100x50 requests.
        AbsoluteLayout.SetLayoutBounds(multiLabelText, new Rect(xPos, yPos-140, 170, 100));


        var multiLabelAddText = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Microsoft.Maui.Controls.Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = 20,
            HeightRequest = 20,
            HorizontalTextAlignment = TextAlignment.Start,
            BackgroundColor = Colors.Transparent
        };

        AbsoluteLayout.SetLayoutFlags(multiLabelAddText, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(multiLabelAddText, new Rect(xPos, yPos-40, 120, 100));


        multiLabelAddText.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(AddNewMultiLabelIconTappedCommand)
        });


        // Insertion order is drawing order: the blue disc is lowest and the button sits above the
        // white disc.
        Children.Add(_blueHalo);
        Children.Add(whiteHalo);
        Children.Add(addButton);
        Children.Add(multiLabelText);
        Children.Add(multiLabelAddText);
    }

    private void AddNewMultiLabelIconTappedCommand(object obj)
    {
        // Raised with EventArgs.Empty; with no subscribers the tap does nothing.
        AddGotItButtonTappedEvent?.Invoke(this, EventArgs.Empty);
    }

}
