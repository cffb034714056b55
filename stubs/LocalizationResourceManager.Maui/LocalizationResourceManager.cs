// Stand-in for the LocalizationResourceManager.Maui package (not served here), written from its callers.

using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace LocalizationResourceManager.Maui;

/// <summary>
/// The one manager of the app. A text is looked up in each ResourceManager in the order they were
/// added; a text that none of them holds stands for itself.
/// </summary>
public class LocalizationResourceManager : ILocalizationResourceManager, ILocalizationSettings, INotifyPropertyChanged
{
    private readonly List<ResourceManager> _resources = new();
    private CultureInfo _currentCulture = CultureInfo.CurrentUICulture;

    private LocalizationResourceManager()
    {
    }

    public static LocalizationResourceManager Current { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    public CultureInfo CurrentCulture
    {
        get => _currentCulture;
        set
        {
            _currentCulture = value ?? CultureInfo.InvariantCulture;
            // An empty name tells every binding on this manager to read again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }

    public string this[string text] => GetValue(text);

    public string GetValue(string text)
    {
        foreach (var resource in _resources)
        {
            var value = resource.GetString(text, _currentCulture);
            if (value is not null)
                return value;
        }

        return text;
    }

    public ILocalizationSettings AddResource(ResourceManager resource)
    {
        _resources.Add(resource ?? throw new ArgumentNullException(nameof(resource)));
        return this;
    }
}
