/*
 * Settings row view that exposes two lines of detail text, each with its own automation id, as
 * bindable properties that XAML can bind or set. The CLR properties only wrap GetValue and
 * SetValue, so all four values live in the bindable property store.
 */
namespace BelneNor.Templates;

public partial class SettingsDetailTextTwoLinesView : SettingsViewBase
{
    /// <summary>
    /// With a null default, an unset line reads as null, not as an empty string.
    /// </summary>
    public static readonly BindableProperty DetailTextFirstLineProperty = BindableProperty.Create(nameof(DetailTextFirstLine), typeof(string), typeof(SettingsDetailTextView), null);
    /// <summary>
    /// A separate id for each line lets UI automation find either line on its own.
    /// </summary>
    public static readonly BindableProperty DetailTextFirstLineAutomationIdProperty = BindableProperty.Create(nameof(DetailTextFirstLineAutomationId), typeof(string), typeof(SettingsDetailTextTwoLinesView), null);

    public static readonly BindableProperty DetailTextSecondLineProperty = BindableProperty.Create(nameof(DetailTextSecondLine), typeof(string), typeof(SettingsDetailTextView), null);
    public static readonly BindableProperty DetailTextSecondLineAutomationIdProperty = BindableProperty.Create(nameof(DetailTextSecondLineAutomationId), typeof(string), typeof(SettingsDetailTextTwoLinesView), null);

    /// <summary>
    /// Values set by code and by binding land in the same store.
    /// </summary>
    public string DetailTextFirstLine
    {
        get => (string)GetValue(DetailTextFirstLineProperty);
        set => SetValue(DetailTextFirstLineProperty, value);
    }

    public string DetailTextFirstLineAutomationId
    {
        get => (string)GetValue(DetailTextFirstLineAutomationIdProperty);
        set => SetValue(DetailTextFirstLineAutomationIdProperty, value);
    }

    public string DetailTextSecondLine
    {
        get => (string)GetValue(DetailTextSecondLineProperty);
        set => SetValue(DetailTextSecondLineProperty, value);
    }

    public string DetailTextSecondLineAutomationId
    {
        get => (string)GetValue(DetailTextSecondLineAutomationIdProperty);
        set => SetValue(DetailTextSecondLineAutomationIdProperty, value);
    }

    /// <summary>
    /// Loads the paired XAML layout.
    /// </summary>
    public SettingsDetailTextTwoLinesView()
	{
		InitializeComponent();
    }
}
