/*
 * Shows the welcome page taken from the DI container and completes when its dismiss command runs,
 * saving the dismissal in settings so later launches skip the task.
 */
using System.Threading.Tasks;
using BelneNor.Pages;
using CymeNia.Common;

namespace BelneNor.Helpers.FirstTimeSetup
{
    internal class WelcomeScreenSetupTask : IFirstTimeSetupTask
    {
        private static bool IsDismissedByUser
        {
            // The settings key is separate from the profession task's, so the two dismissals are
            // tracked separately.
            get => Settings.GetSettings("IsWelcomeScreenSetupTaskComplete", false);
            set => Settings.SetSettings("IsWelcomeScreenSetupTaskComplete", value);
        }
        public bool IsTaskComplete => IsDismissedByUser;

        public async Task RunTask()
        {
            var tcs = new TaskCompletionSource<object>();

			var elmLiteWelcomeBasePage = DI.Container.GetInstance<ELMLiteWelcomeBasePage>();

			// The command is assigned here, so the task completes only when the page invokes
			// DismissPageCommand.
			elmLiteWelcomeBasePage.DismissPageCommand = new Command(() =>
            {
                IsDismissedByUser = true;
                // A second dismiss, before the page is popped, finds the task already completed.
                tcs.TrySetResult(true);
            });

            await Common.CustomNavigation.PushAsync(elmLiteWelcomeBasePage);

            await tcs.Task;
        }

        public Task CleanupTask()
        {
            return Common.CustomNavigation.PopAsync();
        }
    }
}
