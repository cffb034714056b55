/*
 * Pushes the preset category page in first-run mode and completes when the page reports it has
 * finished. Completion is judged only by whether a preset category id is stored.
 */
using BelneNor.Pages;

namespace BelneNor.Helpers.FirstTimeSetup
{
	internal class PresetSetupTask : IFirstTimeSetupTask
	{
		public bool IsTaskComplete => AppSettings.SelectedPresetCategoryId != null;

		public async Task RunTask()
		{
			var presetCategoryIconsPage = new PresetCategoryIconsPage(true);
			var tcs = new TaskCompletionSource<object>();

			EventHandler finishedConfiguringHandler = null;
			finishedConfiguringHandler = (_, _) =>
			{
				presetCategoryIconsPage.FinishedConfiguringEvent -= finishedConfiguringHandler;

				tcs.SetResult(true);
			};
			presetCategoryIconsPage.FinishedConfiguringEvent += finishedConfiguringHandler;

			// The push runs on the main thread.
			await DeviceHelper.RunOnMainThreadAsync(async () =>
			{
				await Common.CustomNavigation.PushAsync(presetCategoryIconsPage);
			});
			
			await tcs.Task;
		}

        public async Task CleanupTask()
        {
	        await MainThread.InvokeOnMainThreadAsync(async () =>
	        {
				await Common.CustomNavigation.PopAsync();
			});
	        
			// Polls every 250 ms until no preset category page is left on the stack, so the next
			// setup step starts with it gone; this loops with no limit while such a page remains.
			while (Common.CustomNavigation.NavigationStack.Any(p => p is PresetCategoryIconsPage))
			{
				await Task.Delay(250);
			}
		}
	}
}
