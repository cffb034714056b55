/*
 * Configures Raygun crash reporting. It tags reports with the client id when one is set, applies
 * the app version and the auto-send preference, and turns off real user monitoring. It then keeps
 * the auto-send flag in step with later preference messages and drops reports whose error message
 * mentions a canceled operation.
 */
using BelneNor.Messages;
using CommunityToolkit.Mvvm.Messaging;
using Raygun4Maui;
using Mindscape.Raygun4Net;

namespace BelneNor.Services;

public class CrashConfigurationService
{
	private readonly IRaygunMauiUserProvider _userProvider;
	private readonly Raygun4MauiSettings _settings;

	public CrashConfigurationService(IRaygunMauiUserProvider userProvider, Raygun4MauiSettings settings)
	{
		_userProvider = userProvider;
		_settings = settings;
	}

	public void ConfigureCrashReporting()
	{
        var clientId = AppSettings.ClientId;
        if(clientId != null)
        {
            _userProvider.SetUser(new RaygunIdentifierMessage(clientId.Value.ToString()));
        }
		_settings.RaygunSettings.ApplicationVersion = AppSettings.AppVersion;
		_settings.RaygunSettings.CatchUnhandledExceptions = AppSettings.CanAutoSendCrashes;
		_settings.EnableRealUserMonitoring = false;
		// Call once per instance: registering the same recipient for this message type twice makes
		// the messenger throw.
		WeakReferenceMessenger.Default.Register<ErrorReportingAllowedChangedMessage>(
			this,
			(_, message) =>
			{
				EnableCrashLogging(message.Value);
			});

		// ignore cancellation exceptions
		RaygunMauiClient.Current.SendingMessage += (object? _, RaygunSendingMessageEventArgs args) =>
		{
			if (args.Message.Details.Error.Message!.Contains("operation canceled", StringComparison.OrdinalIgnoreCase))
			{
				args.Cancel = true;
			}
		};
	}

	private void EnableCrashLogging(bool enable)
	{
		_settings.RaygunSettings.CatchUnhandledExceptions = enable;
	}
}
