/*
 * Shows the profession page taken from the DI container and completes when the page's dismiss
 * command runs, saving the dismissal in settings so later launches skip the task.
 */
using System.Threading.Tasks;
using BelneNor.Pages;
using CymeNia.Common;

namespace BelneNor.Helpers.FirstTimeSetup
{
    internal class UserProfessionSetupTask : IFirstTimeSetupTask
    {
        private static bool IsDismissedByUser
        {
            get => Settings.GetSettings("IsUserProfessionSetupTaskComplete", false);
            set => Settings.SetSettings("IsUserProfessionSetupTaskComplete", value);
        }
        public bool IsTaskComplete => IsDismissedByUser;

        public async Task RunTask()
        {
            var tcs = new TaskCompletionSource<object>();

            // Whether this is a new page on each run depends on how the container registers the
            // type.
            var elmLiteUserProfessionBasePage = DI.Container.GetInstance<ELMLiteUserProfessionBasePage>();

            // The command is assigned here, so the task completes only when the page invokes
            // DismissPageCommand.
            elmLiteUserProfessionBasePage.DismissPageCommand = new Command(() =>
            {
                IsDismissedByUser = true;
                // A second dismiss, before the page is popped, finds the task already completed.
                tcs.TrySetResult(true);
            });

            await Common.CustomNavigation.PushAsync(elmLiteUserProfessionBasePage);

            await tcs.Task;
        }

        public Task CleanupTask()
        {
            return Common.CustomNavigation.PopAsync();
        }
    }
}
