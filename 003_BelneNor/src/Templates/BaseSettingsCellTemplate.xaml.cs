/*
 * A Grid-based settings cell exposing four two-way bindable properties: a left image, a title, a
 * detail action image and a selection flag. IsSelected drives the left image through its change
 * callback, so selecting the cell puts a checkmark there and deselecting it replaces that image.
 * The constructor loads the paired XAML layout through InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace BelneNor.Templates;

public partial class BaseSettingsCellTemplate : Grid
{
    #region LeftImageSource Property

    public static readonly BindableProperty LeftImageSourceProperty = BindableProperty.Create(nameof(LeftImageSource), typeof(ImageSource), typeof(BaseSettingsCellTemplate), defaultBindingMode: BindingMode.TwoWay);

    public ImageSource LeftImageSource
    {
        get => (ImageSource)GetValue(LeftImageSourceProperty);
        set => SetValue(LeftImageSourceProperty, value);
    }

    #endregion

    #region Title Property

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseSettingsCellTemplate), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    #endregion

    #region DetailActionImageSource Property

    public static readonly BindableProperty DetailActionImageSourceProperty = BindableProperty.Create(nameof(DetailActionImageSource), typeof(ImageSource), typeof(BaseSettingsCellTemplate), defaultBindingMode: BindingMode.TwoWay);

    public ImageSource DetailActionImageSource
    {
        get => (ImageSource)GetValue(DetailActionImageSourceProperty);
        set => SetValue(DetailActionImageSourceProperty, value);
    }

    #endregion

    #region IsSelected Property

    /// <summary>
    /// The callback runs only when the stored value actually changes, so with the default of false,
    /// LeftImageSource keeps any assigned image until IsSelected first changes.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(BaseSettingsCellTemplate), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectionChanged);

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    static void OnSelectionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The callback is static and shared by all instances, so the cast recovers which cell
        // changed.
        if (bindable is BaseSettingsCellTemplate controlTemplate)
        {
            // Both the file name and the empty string convert implicitly to ImageSource. Because
            // LeftImageSource is two-way, this overwrites any image bound from outside and pushes
            // the new value back to that source.
            controlTemplate.LeftImageSource = (bool)newValue ? "ic_check_black_24dp.png" : string.Empty;
        }
    }

    #endregion

    public BaseSettingsCellTemplate()
    {
        InitializeComponent();
    }
}
