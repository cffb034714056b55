/*
 * Code-built overlay that places a translucent circular halo, a round add button and a localized
 * hint label at absolute positions taken from a given point. Tapping the button raises
 * AddButtonTappedEvent for the owner to handle. TranslateBlueHalo animates the halo made by the
 * latest LayoutElements call, and ClearElements removes all children so the elements can be laid
 * out again.
 */
using System;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews;

/// <summary>
/// Static AbsoluteLayout overlay that highlights the add button on first use
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public class FirstTimeAddView : AbsoluteLayout
{
    #region events

    /// <summary>
    /// Raised when the Add button is tapped
    /// </summary>
    public event EventHandler AddButtonTappedEvent;

    #endregion

    #region internal fields
    
    /// <summary>
    /// Kept as a field so TranslateBlueHalo can animate it; the constructor calls LayoutElements,
    /// which sets it.
    /// </summary>
    private Frame _blueHalo;

    #endregion
    
    public FirstTimeAddView(double xPos, double yPos)
    {
        LayoutElements(xPos, yPos);
    }

    /// <summary>
    /// Animation moving the halo blob down and to the left
    /// </summary>
    public void TranslateBlueHalo()
    {
        // Moves the 706-wide circle by half its size over 500 ms, so its centre goes from
        // (xPos+353, yPos-353) to (xPos, yPos), the button's top-left corner.
        _blueHalo.TranslateTo(-353, 353, 500, Easing.Linear);
    }

    public void LayoutElements(double xPos,
        double yPos)
    {
        _blueHalo = new Frame()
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

        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.None);
        // The halo sits directly above the point, with its bottom edge at yPos; for example, yPos
        // 600 puts its top at -106. A corner radius of half the size makes it a full circle.
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(xPos, yPos - 706, 706, 706));

        var topFrame = new Frame()
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 24,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = (Color) Application.Current.Resources["AppBarColor"],
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };
        
        AbsoluteLayout.SetLayoutFlags(topFrame, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(topFrame, new Rect(xPos, yPos, 48, 48));
        
        var button = new Button()
        {
            Style = Application.Current.Resources["LightButtonDefaultStyle"] as Style,
            WidthRequest = 48,
            HeightRequest = 48,
            Command = new Command(AddObjectCommand),
            ImageSource = "ic_add_white_24dp.png",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            AutomationId = "FirstTimeAddLabelItemButton"
        };
        
        AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(button, new Rect(xPos, yPos, 48, 48));

        var label = new Label()
        {
            Style = Application.Current.Resources["WhiteTextLargeFontSizeStyle"] as Style,
            WidthRequest = 250,
            HeightRequest = 80,
            Text = "FirstTimeAdd_AddContent".Localize(),
            LineBreakMode = LineBreakMode.WordWrap, 
            BackgroundColor = Colors.Transparent
        };
        
        AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.None);
        // The label is placed 262 to the left of xPos but no closer than 12 to the left edge. For
        // example, xPos 300 gives 38, while xPos 200 gives -62, which is raised to 12.
        AbsoluteLayout.SetLayoutBounds(label, new Rect(Math.Max(12, xPos - 250 - 12), yPos + 140, AutoSize, AutoSize)); 

        // The order of adding sets the stacking, so the halo is drawn under the frame and the
        // button sits on the frame.
        Children.Add(_blueHalo);
        Children.Add(topFrame);
        Children.Add(button);
        Children.Add(label);
    }

    /// <summary>
    /// Calling LayoutElements again without clearing first would add a second set of elements.
    /// </summary>
    public void ClearElements()
    {
        Children.Clear();
    }

    /// <summary>
    /// Command to defer to the underlying view
    /// </summary>
    private void AddObjectCommand()
    {
        // If nothing is subscribed, a tap does nothing.
        AddButtonTappedEvent?.Invoke(this, EventArgs.Empty);
    }
}
