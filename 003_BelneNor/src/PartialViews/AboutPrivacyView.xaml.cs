/*
 * A content view for the privacy section that binds to itself and exposes localized labels, the
 * current reporting settings and commands. Each toggle writes the switch's new value to
 * AppSettings, broadcasts it through the weak-reference messenger, then logs an analytics event.
 * Tap commands show the privacy policy or open an external privacy-request page in the browser.
 * The back command comes from the caller.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using Microsoft.Maui.Controls;
using CymeNia.Logging;
using System;

namespace BelneNor.PartialViews;

public partial class AboutPrivacyView : ContentView
{

	private AsyncCommand _gobackCommand;

	public AboutPrivacyView(AsyncCommand gobackCommand)
	{
		InitializeComponent();
		_gobackCommand = gobackCommand;
		// Binding to itself lets the XAML reach the properties below directly.
		BindingContext = this;
	}

    #region Public Properties
    public string SectionTitle => "Privacy".Localize();
	public string ErrorReporting => "ErrorReporting".Localize();
	public string UsageReporting => "UsageReporting".Localize();
	public string PolicyTitle => "PolicyTitle".Localize();
	public AsyncCommand GoBackCommand
	{
		get => _gobackCommand;
		set
		{
			_gobackCommand = value;
			OnPropertyChanged();
		}
	}
	/// <summary>
	/// The getter builds a new command on each read, and the bound ToggledEventArgs carries the
	/// switch's new state.
	/// </summary>
	public Command OnErrorReporting => new Command<ToggledEventArgs>(ErrorReportingTapped);
	public Command PolicyTapped => new Command(OnPolicyTapped);
	public Command OnUsageReporting => new Command<ToggledEventArgs>(UsageReportingTapped);
	/// <summary>
	/// These raise no change notification, so the switches show the settings as read when bound.
	/// </summary>
	public bool ErrorReportingEnabled => AppSettings.CanAutoSendCrashes;
	public bool UsageReportingEnabled => AppSettings.CanTrackUsage;
	public Command PrivacyChoicesTapped => new Command(OnPrivacyChoicesTapped);
    #endregion

    #region Methods

    private void OnPolicyTapped()
	{
		Common.ShowPrivacyPolicy();
	}

	private void UsageReportingTapped(ToggledEventArgs e)
	{
		AppSettings.CanTrackUsage = e.Value;
		// The setting is stored before the message is sent.
		WeakReferenceMessenger.Default.Send(new UsageReportingChangedMessage(e.Value));
		AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "About Accessed",
			e.Value ? "Usage Reporting ON" : "Usage Reporting OFF"));
	}

	private void ErrorReportingTapped(ToggledEventArgs e)
	{
		AppSettings.CanAutoSendCrashes = e.Value;
		WeakReferenceMessenger.Default.Send(new ErrorReportingAllowedChangedMessage(e.Value));
		// Reads back the setting just assigned from e.Value, so the logged label matches the
		// toggle.
		AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "About Accessed",
			AppSettings.CanAutoSendCrashes ? "Error Reporting ON" : "Error Reporting OFF"));
	}

    private void OnPrivacyChoicesTapped()
    {
	    // The launch is not awaited, and its failures go to the logger, so the analytics call
	    // below runs whether or not the page opens.
	    Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri("https://www.privacy-portal.example/forms/contact/privacy-request")).SafeFireAndForget(
		    ex => ProxyLogger.Instance.Error(GetType(), ex, "Error launching privacy policy in browser."));
     
            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Privacy Choices Accessed",
                    "Update Privacy Choices Clicked"));
    }

    #endregion

}
