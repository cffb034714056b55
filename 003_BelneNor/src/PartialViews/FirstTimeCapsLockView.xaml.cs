using BelneNor.ExtensionMethods;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

#if !ANDROID
using Microsoft.Maui.Platform;
#else
using BelneNor.Platforms.Android;

using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
#endif

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public class FirstTimeCapsLockView : AbsoluteLayout
{
    private readonly Frame _blueHalo;
    private readonly Frame _whiteCircle;
    private readonly ImageButton _capsLockButton;
    private readonly Label _addContentLabel;
    private readonly Label _gotItLabel;

    public event EventHandler CapsLockButtonTappedEvent;

    public FirstTimeCapsLockView()
    {
        _blueHalo = new Frame
        {
            WidthRequest = 706,
            HeightRequest = 706,
            CornerRadius = 353,
            BackgroundColor = (Color) Application.Current!.Resources["TabHighlightColor"],
            Opacity = 0.6,
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };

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

        _capsLockButton = new ImageButton
        {
            Source = "ic_caps_lock_badge.png",
            WidthRequest = 48,
            HeightRequest = 48,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            Aspect = Aspect.Center,
            Style = Application.Current.Resources["DarkImageButtonDefaultStyle"] as Style,
            Command = new Command(CapsLockButtonTappedCommand),
            AutomationId = "FirstTimeAddLabelItemButton"
        };

        _addContentLabel = new Label
        {
            Text = Common.IsELMLite
                ? "ELM_Lite_Caps_Lock_Text".Localize()
                : "FirstTimeCapsLock_AddContent".Localize(),
            Style = Application.Current.Resources["WhiteTextLargeFontSizeStyle"] as Style,
            WidthRequest = 250,
            FontSize = 16,
            HeightRequest = 140,
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };

        _gotItLabel = new Label
        {
            Text = "FirstTimeCapsLock_GotIt".Localize(),
            Style = Application.Current.Resources["WhiteTextLargeFontSizeStyle"] as Style,
            TextDecorations = TextDecorations.Underline,
            WidthRequest = 250,
            HeightRequest = 40,
            HorizontalTextAlignment = TextAlignment.End,
            BackgroundColor = Colors.Transparent
        };
        _gotItLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(CapsLockButtonTappedCommand)
        });

        Children.Add(_blueHalo);
        Children.Add(_whiteCircle);
        Children.Add(_capsLockButton);
        Children.Add(_addContentLabel);
        Children.Add(_gotItLabel);
    }

    public void TranslateBlueHalo()
    {
        _blueHalo.TranslateTo(353, 353, 500, Easing.Linear);
    }

    public void LayoutElements(double xPos, double yPos)
    {
        var heightHack = DeviceInfo.Platform == DevicePlatform.iOS ? DeviceInfo.Idiom == DeviceIdiom.Tablet ? 24 : 48 : 0;
        
        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(xPos - 706, yPos - 706, 706, 706));
        
        AbsoluteLayout.SetLayoutFlags(_whiteCircle, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(_whiteCircle, new Rect(xPos, yPos - heightHack, 48, 48));

        AbsoluteLayout.SetLayoutFlags(_capsLockButton, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(_capsLockButton, new Rect(xPos, yPos - heightHack, 48, 48));
        
        AbsoluteLayout.SetLayoutFlags(_addContentLabel, AbsoluteLayoutFlags.None);
        var contentX = Math.Max(12, xPos - 230 - 12);
        var contentY = yPos + 100;
        AbsoluteLayout.SetLayoutBounds(_addContentLabel, new Rect(contentX, contentY, AutoSize, AutoSize));
        
        AbsoluteLayout.SetLayoutFlags(_gotItLabel, AbsoluteLayoutFlags.None);
        if (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet))
        {
            AbsoluteLayout.SetLayoutBounds(_gotItLabel, new Rect(contentX + 400, contentY + 120, _addContentLabel.WidthRequest,
                AutoSize));
        }
        else
        {
            AbsoluteLayout.SetLayoutBounds(_gotItLabel, new Rect(contentX, contentY + 120, _addContentLabel.WidthRequest,
                AutoSize));
        }
    }

    private void CapsLockButtonTappedCommand()
    {
        CapsLockButtonTappedEvent?.Invoke(this, EventArgs.Empty);
    }
}
