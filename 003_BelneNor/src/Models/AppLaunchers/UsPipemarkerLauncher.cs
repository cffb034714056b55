/*
 * Opens a PipemarkerListPage and prepares it for a new pipemarker, with no printer query or part
 * and ribbon selection. It uses its own semaphore but shares the static IsLaunchingApp flag with
 * the other launchers.
 */
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;

namespace BelneNor.Models.AppLaunchers
{
    public class UsPipemarkerLauncher : BaseAppLauncher
    {
        private static readonly SemaphoreSlim _semaphoreSlim = new(initialCount: 1, maxCount: 1);

        protected override AppType ApplicationType => AppType.UsPipemarker;

        public override async Task LaunchAppAsync(bool forceGraphicsMode = false) // forceGraphicsMode is ignored for Pipemarker
        {
            await _semaphoreSlim.WaitAsync();
            // Records whether this call set the flag. The early return sits inside the try, so the
            // finally still releases the semaphore but leaves the flag owned by the running
            // launch.
            bool ownsLaunchFlag = false;
            try
            {
                if (IsLaunchingApp)
                {
                    return;
                }
                IsLaunchingApp = true;
                ownsLaunchFlag = true;
                var editorPage = new PipemarkerListPage();
                // The page is pushed before it is initialised, the reverse of the base flow, which
                // creates the label before pushing.
                await Common.CustomNavigation.PushAsync(editorPage);
                await editorPage.InitializeEditorForNewPipemarker();

                BelneNor.Helpers.AnalyticsHelper.TryLogAnalytics(() =>
                {
                    string category = $"Created with {ApplicationType} App";
                    Common.Analytics?.LogEvent("Files", "New File Created", category);
                });
            }
            finally
            {
                if (ownsLaunchFlag)
                {
                    IsLaunchingApp = false;
                }
                _semaphoreSlim.Release();
            }
        }
    }
}
