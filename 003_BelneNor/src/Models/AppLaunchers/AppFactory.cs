/*
 * Resolves a launcher type from the type name in the app data, builds it with its parameterless
 * constructor and awaits its launch. Any exception is logged, then the loading spinner is hidden
 * and an error snackbar is shown.
 */
using BelneNor.ExtensionMethods;
using CymeNia.Logging;
using AsyncAwaitBestPractices;
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers;

internal static class AppFactory
{
    public static async Task LaunchApp(AppData appData)
    {
        try
        {
            // Type.GetType returns null for an unresolved name, so nothing launches and no
            // exception is raised.
            var type = Type.GetType(appData.LaunchType);
            var constructor = type?.GetConstructor(Type.EmptyTypes);

            if (constructor?.Invoke(null) is IAppLauncher launcher)
            {
                await launcher.LaunchAppAsync();
            }
        }
        catch (Exception ex)
        {
            CymeNia.Logging.ProxyLogger.Instance.Error(typeof(AppFactory), ex, $"Failed to launch app with app type ID: {appData?.AppTypeId}.");

            await Common.CustomNavigation.HideLoadingSpinner();
            // The snackbar task is not awaited; its failures are logged through this callback
            // instead.
            Common.CustomNavigation.ShowSnackbarMessage("DisplayLabelFailedErrorMessage".Localize()).SafeFireAndForget(e =>
            {
                ProxyLogger.Instance.Error(typeof(AppFactory), e, $"Failed to show snackbar.");
            });
        }
    }
}
