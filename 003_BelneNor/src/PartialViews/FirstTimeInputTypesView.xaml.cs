/*
 * Builds a first-time hint overlay: a translucent 706-pixel disc, a white 48-pixel circle, an
 * image button over the circle, and a text label. The constructor only creates the four children
 * and adds them. LayoutElements sets their absolute bounds without adding children, so it can be
 * called again to move them. TranslateBlueHalo slides the disc, and a button tap raises
 * InputTypesButtonTappedEvent.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public class FirstTimeInputTypesView : AbsoluteLayout
{
    readonly Frame _blueHalo;
    readonly Frame _whiteCircle;
    readonly Button _inputTypesButton;
    readonly Label _addContentLabel;
    public event EventHandler InputTypesButtonTappedEvent;
    public FirstTimeInputTypesView(double xPos, double yPos)
	{
        #region Blue Halo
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
        #endregion
        #region White Circle
        _whiteCircle = new Frame
        {
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 24,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.White,
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };
        #endregion
        #region Input Types Button
        _inputTypesButton = new Button
        {
            ImageSource = "baseline_keyboard_hide_black_24.png",
            WidthRequest = 48,
            HeightRequest = 48,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            Style = Application.Current.Resources["DarkButtonDefaultStyle"] as Style,
            Command = new Command(InputTypesButtonTappedCommand),
            AutomationId = "FirstTimeAddLabelItemButton"
        };
        #endregion
        #region Add Content Label
        _addContentLabel = new Label()
        {
            Text = "FirstTimeInputTypes_AddContent".Localize(),
            Style = Application.Current.Resources["WhiteTextLargeFontSizeStyle"] as Style,
            WidthRequest = 250,
            HeightRequest = 80,
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };
        #endregion
        // The children are added without layout bounds, so LayoutElements has to run to place them
        // around the target point.
        Children.Add(_blueHalo);
        Children.Add(_whiteCircle);
        Children.Add(_inputTypesButton);
        Children.Add(_addContentLabel);
    }
    public void TranslateBlueHalo()
    {
        // Half the disc's requested size is 353 by 353. The move takes its center from (xPos -
        // 353, yPos - 353) to (xPos, yPos) over 500 ms.
        this._blueHalo.TranslateTo(this._blueHalo.WidthRequest / 2, this._blueHalo.HeightRequest / 2, 500, Easing.Linear);
    }
    public void LayoutElements(double xPos, double yPos)
    {
        // This upward shift applies only to the circle and the button: 48 on iOS phones, 24 on iOS
        // tablets and 0 on other platforms. The disc and the label keep their unshifted positions.
        var heightAdjustmentIOS = (DeviceInfo.Platform == DevicePlatform.iOS) ? ((DeviceInfo.Idiom == DeviceIdiom.Tablet) ? 24 : 48) : 0;
        AbsoluteLayout.SetLayoutFlags(this._blueHalo, AbsoluteLayoutFlags.None);
        // Puts the disc's bottom-right corner at (xPos, yPos), which the later translation turns
        // into the disc's center.
        AbsoluteLayout.SetLayoutBounds(this._blueHalo, new Rect(xPos - 706, yPos - 706, 706, 706));
        AbsoluteLayout.SetLayoutFlags(this._whiteCircle, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(this._whiteCircle, new Rect(xPos, yPos - heightAdjustmentIOS, 48, 48));
        AbsoluteLayout.SetLayoutFlags(this._inputTypesButton, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(this._inputTypesButton, new Rect(xPos, yPos - heightAdjustmentIOS, 48, 48));
        AbsoluteLayout.SetLayoutFlags(this._addContentLabel, AbsoluteLayoutFlags.None);
        // The left edge sits the label's 250-pixel width plus 12 left of xPos and is clamped to
        // 12: xPos 400 gives 138, and xPos 100 gives 12. The top sits 140 below yPos, and this
        // position ignores the iOS shift.
        AbsoluteLayout.SetLayoutBounds(this._addContentLabel, new Rect(Math.Max(12.0, xPos - _addContentLabel.WidthRequest - 12), yPos + 40 + 100, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
    }
    private void InputTypesButtonTappedCommand()
    {
        InputTypesButtonTappedEvent?.Invoke(this, EventArgs.Empty);
    }
}
