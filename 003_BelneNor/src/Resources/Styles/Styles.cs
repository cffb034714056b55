namespace BelneNor.Resources.Styles;

/// <summary>
/// Keys of the app's shared styles (the application's Resources/Styles/Styles.xaml) that code takes by name.
/// </summary>
public static class Styles
{
    public const string DarkModalOkButtonStyle = nameof(DarkModalOkButtonStyle);

    public const string DarkModalCancelButtonStyle = nameof(DarkModalCancelButtonStyle);
}
