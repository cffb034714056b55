using BelneNor.ExtensionMethods;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

#if ANDROID
using BelneNor.Platforms.Android;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
#endif

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public class FirstTimeAddViewForNewPipemarker : AbsoluteLayout
{
    Frame _blueHalo = null!;
    
    public FirstTimeAddViewForNewPipemarker(Rect plusButtonBounds)
    {
        LayoutElements(plusButtonBounds);
    }

    public void TranslateBlueHalo()
    {
        _blueHalo.TranslateTo(-353, -353, 500, Easing.Linear);
    }

    public event EventHandler? AddButtonTappedEvent;

    public void LayoutElements(Rect plusButtonBounds)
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

        AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(plusButtonBounds.X, plusButtonBounds.Y, 706, 706));
        
        var heightHack = DeviceInfo.Platform == DevicePlatform.iOS ? 35 : 0;
        
        var whiteCircle = new Frame
        {
            WidthRequest = 80,
            HeightRequest = 80,
            CornerRadius = 40,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = (Color) Application.Current.Resources["AppBackgroundColor"],
            Padding = 0,
            HasShadow = false,
            InputTransparent = false
        };
        
        AbsoluteLayout.SetLayoutFlags(whiteCircle, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(whiteCircle, new Rect(plusButtonBounds.X + (plusButtonBounds.Width / 2) - 40,
            plusButtonBounds.Y + (plusButtonBounds.Height / 2) - 40 - 5 - heightHack,
            80, 80));
        
        var addLabelItemButton = new ImageButton
        {
            Source = "fab_add.png",
            WidthRequest = 96,
            HeightRequest = 96,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = 0,
            Aspect = Aspect.Fill,
            Style = Application.Current.Resources["LightImageButtonDefaultStyle"] as Style,
            Command = new Command(() => { AddButtonTappedEvent?.Invoke(this, EventArgs.Empty); }),
            AutomationId = "FirstTimeAddLabelItemButton"
        };

        AbsoluteLayout.SetLayoutFlags(addLabelItemButton, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(addLabelItemButton, new Rect(plusButtonBounds.X + (plusButtonBounds.Width / 2) - 48,
            plusButtonBounds.Y + (plusButtonBounds.Height / 2) - 48 - 0 - heightHack, 96, 96));

        var addLabel = new Label
        {
            Text = "Pipemarker_FirstTimeAddText".Localize(),
            Style = Application.Current.Resources["WhiteTextLargeFontSizeStyle"] as Style,
            WidthRequest = 260,
            HeightRequest = 80,
            LineBreakMode = LineBreakMode.WordWrap,
            BackgroundColor = Colors.Transparent
        };


        AbsoluteLayout.SetLayoutFlags(addLabel, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(addLabel, new Rect(Math.Max(12,plusButtonBounds.X - 260 - 12), plusButtonBounds.Y - 140, AutoSize, AutoSize));

        Children.Add(_blueHalo);
        Children.Add(whiteCircle);
        Children.Add(addLabelItemButton);
        Children.Add(addLabel);
    }

    public void ClearElements()
    {
        Children.Clear();
    }
}
