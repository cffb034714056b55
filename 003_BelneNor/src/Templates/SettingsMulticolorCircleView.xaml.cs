/*
 * Settings view exposing a top and a bottom color as bindable properties, defaulting to black and
 * white.
 */
using BelneNor.Controls;
using BelneNor.Resources;
using Microsoft.Maui.Graphics;

namespace BelneNor.Templates;

public partial class SettingsMulticolorCircleView : SettingsViewBase
{

    /// <summary>
    /// Both bind two-way by default, so changes made in the view reach the bound source.
    /// </summary>
    public static readonly BindableProperty TopColorProperty = BindableProperty.Create(nameof(TopColor), typeof(Color), typeof(SettingsMulticolorCircleView), Colors.Black,BindingMode.TwoWay);
    public static readonly BindableProperty BottomColorProperty = BindableProperty.Create(nameof(BottomColor), typeof(Color), typeof(SettingsMulticolorCircleView), Colors.White, BindingMode.TwoWay);


    public Color TopColor
    {
        get { return (Color)GetValue(TopColorProperty); }
        set { SetValue(TopColorProperty, value); }
    }
    public Color BottomColor
    {
        get { return (Color)GetValue(BottomColorProperty); }
        set { SetValue(BottomColorProperty, value); }
    }

    public SettingsMulticolorCircleView()
        {
            // Loads the XAML half of this partial class; its elements exist only after this call.
            InitializeComponent();

        }
    }
