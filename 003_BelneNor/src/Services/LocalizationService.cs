using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using BelneNor.ViewModels;
using Microsoft.Maui.Storage;
using CymeNia.Logging;
using LocalizationResourceManager.Maui;
using BelneNor.ExtensionMethods;

#if ANDROID
using Java.Util;
using Locale = Java.Util.Locale;
#endif

namespace BelneNor.Services;

public class LocalizationService
{
    private readonly ILocalizationResourceManager _resourceManager;
    public ILocalizationResourceManager ResourceManager => _resourceManager;

    public LocalizationService(ILocalizationResourceManager resourceManager)
    {
        _resourceManager = resourceManager;
    }

    public LanguageViewModel? CurrentLanguage
    {
        get
        {
            LanguageViewModel? model = null;
            var langKey = Preferences.Default.Get<string>("CurrentLanguageKey", null);
            if (langKey == null)
                return model;

            try
            {
                model = JsonSerializer.Deserialize<LanguageViewModel>(langKey);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(LocalizationService), ex);
                //doesn't throw anything - assume need to change anyway
            }
                
            return model;
        }
        set
        {
            var currentValue = CurrentLanguage;
            if (currentValue == null)
            {
                Preferences.Default.Set("CurrentLanguageKey", JsonSerializer.Serialize(value));
                SetupAppCulture();
            }
            else if (currentValue != value)
            {
                Preferences.Default.Set("CurrentLanguageKey", JsonSerializer.Serialize(value));
                SetupAppCulture();
            }
        }
    }

    public IEnumerable<LanguageViewModel> SupportedLanguages
    {
        get
        {
            return new List<LanguageViewModel>
        {
            new LanguageViewModel { CultureCode = "en-US", Name = GetName("en-US"), PartsDatabaseCultureCode = "en-us"},
            new LanguageViewModel { CultureCode = "ms", Name = GetName("ms"), PartsDatabaseCultureCode = "ms-my"},
            new LanguageViewModel { CultureCode = "id-ID", Name = GetName("id-ID"), PartsDatabaseCultureCode = "id-id"},
            new LanguageViewModel { CultureCode = "cs-CZ", Name = GetName("cs-CZ"), PartsDatabaseCultureCode = "cs"},
            new LanguageViewModel { CultureCode = "da-DK", Name = GetName("da-DK"), PartsDatabaseCultureCode = "da"},
            new LanguageViewModel { CultureCode = "de-DE", Name = GetName("de-DE"), PartsDatabaseCultureCode = "de"},
            new LanguageViewModel { CultureCode = "et-EE", Name = GetName("et-EE"), PartsDatabaseCultureCode = "et"},
            new LanguageViewModel { CultureCode = "es", Name = GetName("es"), PartsDatabaseCultureCode = "es-es"},
            new LanguageViewModel { CultureCode = "fr", Name = GetName("fr"), PartsDatabaseCultureCode = "fr-fr"},
            new LanguageViewModel { CultureCode = "hr-HR", Name = GetName("hr-HR"), PartsDatabaseCultureCode = "hr"},
            new LanguageViewModel { CultureCode = "it-IT", Name = GetName("it-IT"), PartsDatabaseCultureCode = "it"},
            new LanguageViewModel { CultureCode = "hu-HU", Name = GetName("hu-HU"), PartsDatabaseCultureCode = "hu"},
            new LanguageViewModel { CultureCode = "nl-NL", Name = GetName("nl-NL"), PartsDatabaseCultureCode = "nl"},
            new LanguageViewModel { CultureCode = "nb-NO", Name = GetName("nb-NO"), PartsDatabaseCultureCode = "no"},
            new LanguageViewModel { CultureCode = "pl-PL", Name = GetName("pl-PL"), PartsDatabaseCultureCode = "pl"},
            new LanguageViewModel { CultureCode = "pt", Name = GetName("pt"), PartsDatabaseCultureCode = "pt-pt"},
            new LanguageViewModel { CultureCode = "ro-RO", Name = GetName("ro-RO"), PartsDatabaseCultureCode = "ro"},
            new LanguageViewModel { CultureCode = "sk-SK", Name = GetName("sk-SK"), PartsDatabaseCultureCode = "sk"},
            new LanguageViewModel { CultureCode = "sl-SI", Name = GetName("sl-SI"), PartsDatabaseCultureCode = "sl"},
            new LanguageViewModel { CultureCode = "fi-FI", Name = GetName("fi-FI"), PartsDatabaseCultureCode = "fi"},
            new LanguageViewModel { CultureCode = "sv-SE", Name = GetName("sv-SE"), PartsDatabaseCultureCode = "sv"},
            new LanguageViewModel { CultureCode = "vi-VN", Name = GetName("vi-VN"), PartsDatabaseCultureCode = "vi"},
            new LanguageViewModel { CultureCode = "tr-TR", Name = GetName("tr-TR"), PartsDatabaseCultureCode = "tr"},
            new LanguageViewModel { CultureCode = "bg-BG", Name = GetName("bg-BG"), PartsDatabaseCultureCode = "bg"},
            new LanguageViewModel { CultureCode = "ru-RU", Name = GetName("ru-RU"), PartsDatabaseCultureCode = "ru"},
            new LanguageViewModel { CultureCode = "ko-KR", Name = GetName("ko-KR"), PartsDatabaseCultureCode = "ko"},
            new LanguageViewModel { CultureCode = "zh-CN", Name = GetName("zh-CN"), PartsDatabaseCultureCode = "zh-cn"},
            new LanguageViewModel { CultureCode = "zh-TW", Name = GetName("zh-TW"), PartsDatabaseCultureCode = "zh-tw"},
            new LanguageViewModel { CultureCode = "th-TH", Name = GetName("th-TH"), PartsDatabaseCultureCode = "th-th"},
            new LanguageViewModel { CultureCode = "ja-JP", Name = GetName("ja-JP"), PartsDatabaseCultureCode = "ja"},
            new LanguageViewModel { CultureCode = "he-IL", Name = GetName("he-IL"), PartsDatabaseCultureCode = "he-il"},
            new LanguageViewModel { CultureCode = "ar", Name = GetName("ar"), PartsDatabaseCultureCode = "ar"}
        };
        }
    }

    public void SetupAppCulture()
    {
        try
        {
            var deviceCulture = GetNativeCulture();
            var currentCulture = deviceCulture;

            var currentLanguageViewModel = CurrentLanguage;
            var allSupportedLanguages = SupportedLanguages.ToList();
            allSupportedLanguages.Add(new LanguageViewModel { CultureCode = "iw-il", Name = GetName("he-IL") });

            if (currentLanguageViewModel == null) // If no current language, set a default value
            {
                currentLanguageViewModel = allSupportedLanguages.FirstOrDefault(l => string.Compare(currentCulture, l.CultureCode, StringComparison.OrdinalIgnoreCase) == 0);
                if (currentLanguageViewModel == null && currentCulture.Length >= 2) // No luck finding a language, try to find one that matches the current language only without the locale attached
                {
                    currentLanguageViewModel = allSupportedLanguages.FirstOrDefault(l => string.Compare(currentCulture.Substring(0, 2), l.CultureCode.Substring(0, 2), StringComparison.OrdinalIgnoreCase) == 0);
                }

                if (currentLanguageViewModel != null)
                {
                    if (currentLanguageViewModel.CultureCode == "iw-il") // Supporting old android locale for hebrew
                    {
                        currentLanguageViewModel = allSupportedLanguages.FirstOrDefault(l => l.CultureCode == "he-IL");
                    }                    
                }
                else // Default to english if no languages matched the criteria above
                {
                    currentLanguageViewModel = new LanguageViewModel { Name = new CultureInfo("en-US").NativeName, CultureCode = "en-US" };
                }
            }
            else // If user has a preferred language, use that instead of the device language
            {
                currentCulture = currentLanguageViewModel.CultureCode;
            }

            // It's possible that the device is set to a culture that doesn't exist (the country code doesn't match the language code)
            // In that case, look for a supported language with the same country code
            if (CultureInfo.GetCultures(CultureTypes.AllCultures).All(c => c.Name != currentCulture))
            {
                var countryCodeViewModel = allSupportedLanguages.FirstOrDefault(l => l.CultureCode.Length >= 5 && currentCulture.Length >= 5 && string.Compare(currentCulture.Substring(3, 2), l.CultureCode.Substring(3, 2), StringComparison.OrdinalIgnoreCase) == 0); // Compare country code only
                if (countryCodeViewModel != null)
                {
                    currentCulture = countryCodeViewModel.CultureCode;
                }
            }

            // Set the language triggering the binding value change
            ProxyLogger.Instance.Info(typeof(LocalizationService), $"Device culture: {deviceCulture}, Target culture: {currentCulture}");
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(currentCulture);
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
            _resourceManager.CurrentCulture = new CultureInfo(currentCulture);
            AppSettings.SelectedLanguage = currentLanguageViewModel;
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(typeof(LocalizationService), ex, $"Error finding and/or setting culture.");
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
        }
    }

    private static string GetName(string cultureKey)
    {
        switch (cultureKey.ToLower())
        {
            case "id-id":
                return "Bahasa Indonesia";
            case "ms":
                return "Bahasa Malaysia";
            case "nb-no":
                return "Norsk"; //Norwegian
            case "zh-cn":
                return "中文(简体)"; //Chinese Simplified
            case "zh-tw":
                return "中文(繁体)"; //Chinese Traditional
            default:
                return new CultureInfo(cultureKey.Substring(0, 2)).NativeName.UpperFirst();
        }
    }

    private static string GetNativeCulture()
    {
#if ANDROID
        Locale currentLocale = Locale.Default;

        if (currentLocale.Language.ToLower() == "in")
        {
            return "ID-" + currentLocale.Country;
        }
        else
        {
            return currentLocale.Language + "-" + currentLocale.Country;
        }
#endif
        return string.Empty;
    }
}
