/*
 * Builds a first-time hint overlay at absolute pixel positions around the point (xPos, yPos): a
 * translucent 706-pixel disc, a 48-pixel circle with an image button on it, and two text labels.
 * The constructor builds and places everything through LayoutElements. A tap on the button or on
 * the got-it label raises AddNewTemplateButtonTappedEvent. TranslateBlueHalo slides the disc into
 * place, and ClearElements empties the overlay.
 */
using System;
using CommunityToolkit.Maui.Converters;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews;

class FirstTimeELMLiteView : AbsoluteLayout
{
    /// <summary>
    /// Kept as a field, unlike the other children, because TranslateBlueHalo animates it after
    /// LayoutElements assigns it.
    /// </summary>
    Frame _blueHalo;
    public event EventHandler AddNewTemplateButtonTappedEvent;
    public FirstTimeELMLiteView(double xPos, double yPos)
    {
        LayoutElements(xPos, yPos);
    }
    public void LayoutElements(double xPos, double yPos)
    {
        _blueHalo = new Frame
        {
            WidthRequest = 706,
            HeightRequest = 706,
            CornerRadius = 353,
            BackgroundColor = (Color)Application.Current.Resources["TabHighlightColor"],
            Opacity = 0.6,
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };

        AbsoluteLayout.SetLayoutFlags(this._blueHalo, AbsoluteLayoutFlags.None);
        // The disc's bottom-right corner sits at (xPos, yPos), which is the button's top-left
        // corner. For (300, 500) the disc spans x from -406 to 300 and y from -206 to 500, so most
        // of it is off screen until it is translated.
        AbsoluteLayout.SetLayoutBounds(this._blueHalo, new Rect(xPos - 706, yPos - 706, 706, 706));

        var whiteCircle = new Frame
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 24,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = (Color)Application.Current.Resources["AppBarColor"],
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };

        AbsoluteLayout.SetLayoutFlags(whiteCircle, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(whiteCircle, new Rect(xPos, yPos, 48, 48));

        var inputTypesButton = new Button
        {
            ImageSource = "new_template.png",
            WidthRequest = 48,
            HeightRequest = 48,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            Style = Application.Current.Resources["LightButtonDefaultStyle"] as Style,
            Command = new Command(AddNewTemplateTappedCommand),
            AutomationId = "FirstTimeAddLabelItemButton"
        };

        AbsoluteLayout.SetLayoutFlags(inputTypesButton, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(inputTypesButton, new Rect(xPos, yPos, 48, 48));

        var addContentLabel = new Label
        {
            Text = "FirstTimeAdd_ELMLite_AddContent".Localize(),
            Style = Application.Current.Resources["WhiteTextValueFontSizeStyle"] as Style,
            WidthRequest = 250,
            HeightRequest = 80,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };

        AbsoluteLayout.SetLayoutFlags(addContentLabel, AbsoluteLayoutFlags.None);
        // The left edge sits 250 plus 12 pixels left of xPos and is clamped to at least 12: xPos
        // 300 gives 38, and xPos 200 gives max(12, -62) = 12. AutoSize lets the label's own size
        // requests decide its size.
        AbsoluteLayout.SetLayoutBounds(addContentLabel, new Rect(
            Math.Max(12, xPos - 250 - 12),
            yPos + 120,
            AbsoluteLayout.AutoSize,
            AbsoluteLayout.AutoSize));

        var gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextHeaderFontSizeStyle"] as Style,
            WidthRequest = 250,
            HeightRequest = 40,
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.Transparent,
            GestureRecognizers = { new TapGestureRecognizer { Command = new Command(AddNewTemplateTappedCommand) } }
        };

        AbsoluteLayout.SetLayoutFlags(gotItLabel, AbsoluteLayoutFlags.None);
        // Uses the same horizontal rule as the content label, but sits 80 pixels lower (yPos + 200
        // against yPos + 120), which matches that label's 80-pixel height request.
        AbsoluteLayout.SetLayoutBounds(gotItLabel, new Rect(
            Math.Max(12, xPos - 250 - 12),
            yPos + 200,
            AbsoluteLayout.AutoSize,
            AbsoluteLayout.AutoSize));

        // Add order sets drawing order, since later children draw over earlier ones. The button
        // therefore lies above the circle, and both lie above the disc.
        Children.Add(_blueHalo);
        Children.Add(whiteCircle);
        Children.Add(inputTypesButton);
        Children.Add(addContentLabel);
        Children.Add(gotItLabel);
    }

    public void TranslateBlueHalo()
    {
        // Moves the disc by half its side over 500 ms. Its center, first at (xPos - 353, yPos -
        // 353), ends at (xPos, yPos).
        this._blueHalo.TranslateTo(353, 353, 500, Easing.Linear);
    }
    void AddNewTemplateTappedCommand()
    {
        AddNewTemplateButtonTappedEvent?.Invoke(this, EventArgs.Empty);
    }
    public void ClearElements()
    {
        this.Children.Clear();
    }
}
