/*
 * XAML markup extension whose content Text is a key and which yields its localized string, or null
 * when Text is unset.
 */
using LocalizationResourceManager.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.ExtensionMethods;

[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension
{
    public string? Text { get; set; }

    public object? ProvideValue(IServiceProvider serviceProvider)
    {
        return Text?.Localize();
    }
}
