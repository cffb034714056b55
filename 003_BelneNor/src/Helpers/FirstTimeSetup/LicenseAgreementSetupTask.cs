/*
 * Shows the policy page and completes once the user accepts, saving acceptance in settings so the
 * task counts as done on later launches.
 */
using System.Threading.Tasks;
using BelneNor.Pages;

namespace BelneNor.Helpers.FirstTimeSetup
{
	internal class LicenseAgreementSetupTask : IFirstTimeSetupTask
	{
		private const string LicenseAcceptedKey = "app_LicenseAcceptedKey";

		public bool IsTaskComplete => IsLicenseAccepted;

		private static bool IsLicenseAccepted
		{
			get => Settings.GetSettings(LicenseAcceptedKey, false);
			set => Settings.SetSettings(LicenseAcceptedKey, value);
		}

		public async Task RunTask()
		{
			var policyAcceptPage = new PolicyAcceptPage();
			var tcs = new TaskCompletionSource<object>();

			// Declared first so the lambda can unsubscribe itself; this keeps SetResult, which
			// throws on a second call, from running twice.
			EventHandler licenseAcceptedHandler = null;
			licenseAcceptedHandler = (_, _) =>
			{
				IsLicenseAccepted = true;
				
				policyAcceptPage.LicenseAcceptedEvent -= licenseAcceptedHandler;

				tcs.SetResult(true);
			};
			policyAcceptPage.LicenseAcceptedEvent += licenseAcceptedHandler;

			await Task.Delay(500);
			await Common.CustomNavigation.PushAsync(policyAcceptPage);
			await tcs.Task;
		}

		public Task CleanupTask()
		{
			return Common.CustomNavigation.PopAsync();
		}
	}
}
