namespace BelneNor.Resources.Styles;

/// <summary>
/// The app's styles, merged into the application's resources; code takes a style by its key
/// (nameof one of the properties below).
/// </summary>
public partial class Styles : ResourceDictionary
{
    public Styles()
    {
        InitializeComponent();
    }

    public Style DarkModalOkButtonStyle => (Style)this[nameof(DarkModalOkButtonStyle)];

    public Style DarkModalCancelButtonStyle => (Style)this[nameof(DarkModalCancelButtonStyle)];
}
