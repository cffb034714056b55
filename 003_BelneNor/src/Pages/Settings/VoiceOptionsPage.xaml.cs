/*
 * Lets the user choose a voice display option and a speech timeout, and saves each choice to
 * AppSettings as soon as it is made. The constructor loads the stored values, using defaults when
 * none exist, and the page binds to itself. A command opens a page of examples.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using CymeNia.Logging;

namespace BelneNor.Pages.Settings;

public partial class VoiceOptionsPage : BaseContentPage
{
    #region Fields

    /// <summary>
    /// Used when AppSettings has no stored display setting.
    /// </summary>
    const string DefaultSelectedOption = "Digits";

    const string DefaultSelectedTimeOutOption = "1";
    
    string _selectedOption;
    
    string _selectedTimeOutOption;

    #endregion

    #region Properties

    public string SelectedOption
    {
        get => _selectedOption;
        set
        {
            // A null assignment is ignored, so the field and the stored setting both stay
            // unchanged.
            if (value != null)
            {
                _selectedOption = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                AppSettings.VoiceDisplaySetting = value;
                OnPropertyChanged(nameof(SelectedOption));
            }
        }
    }

    public string SelectedTimeOutOption
    {
        get => _selectedTimeOutOption;
        set
        {
            if (value != null)
            {
                _selectedTimeOutOption = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                AppSettings.VoiceSpeechTiming = value;
                OnPropertyChanged(nameof(SelectedTimeOutOption));
            }
        }
    }

    /// <summary>
    /// The timeout choice is shown only on Android.
    /// </summary>
    public bool IsTimeoutVisible => DeviceInfo.Platform == DevicePlatform.Android;

    ICommand? _howToTappedCommand;
    /// <summary>
    /// Created once on first access. Exceptions from navigation are logged rather than thrown.
    /// </summary>
    public ICommand HowToTappedCommand => _howToTappedCommand ??= new AsyncCommand(OnHowToTapped, onException: ex =>
    {
        ProxyLogger.Instance.Error(ex);
    });

    #endregion

    #region Construstor

    public VoiceOptionsPage()
    {
        InitializeComponent();
        // Assigning the fields rather than the properties avoids writing back to AppSettings or
        // raising change notifications during construction.
        _selectedOption = AppSettings.VoiceDisplaySetting ?? DefaultSelectedOption;
        _selectedTimeOutOption = AppSettings.VoiceSpeechTiming ?? DefaultSelectedTimeOutOption;
        BindingContext = this;
    }
    
    #endregion

    #region Methods

    async Task OnHowToTapped()
    {
        // ReSharper disable once UseObjectOrCollectionInitializer
        var page = new VoiceHowToExamplesPage();
        await Navigation.PushAsync(page);

    }
    #endregion
}
