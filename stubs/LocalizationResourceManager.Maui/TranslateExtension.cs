// Stand-in for the LocalizationResourceManager.Maui package (not served here), written from its callers.

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace LocalizationResourceManager.Maui;

/// <summary>
/// <c>{localization:Translate key}</c>: the text of <c>key</c> in the current culture, read again when
/// the culture changes.
/// </summary>
[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Text { get; set; } = string.Empty;

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
        => new Binding
        {
            Mode = BindingMode.OneWay,
            Path = $"[{Text}]",
            Source = LocalizationResourceManager.Current,
        };

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
