/*
 * Runs the first-time setup steps in order, each one showing a page and waiting for the user,
 * through one shared instance that also reports whether every step is done. The full app uses
 * license, printer and preset tasks; ELM Lite uses license, profession and welcome tasks. Each run
 * skips completed tasks. A step's cleanup starts right after the step and is awaited before the
 * next step runs, so only one step's page is up at a time.
 */
using PE.PrinterServices;
using CymeNia.Common;
using CymeNia.Logging;

namespace BelneNor.Helpers.FirstTimeSetup
{
	public class FirstTimeSetupHelper
	{
		private static FirstTimeSetupHelper _firstTimeSetupHelperInstance;
		private readonly List<IFirstTimeSetupTask> _firstTimeSetupTasks = new List<IFirstTimeSetupTask>() { new LicenseAgreementSetupTask(), new PrinterSetupTask(), new PresetSetupTask() };
		private readonly List<IFirstTimeSetupTask> _firstTimeELMLiteSetupTasks = new List<IFirstTimeSetupTask>() { new LicenseAgreementSetupTask(), new UserProfessionSetupTask(), new WelcomeScreenSetupTask() };

		public FirstTimeSetupHelper()
		{

		}

		/// <summary>
		/// Created on first access and reused afterwards.
		/// </summary>
		public static FirstTimeSetupHelper Instance => _firstTimeSetupHelperInstance ??= new FirstTimeSetupHelper();

		/// <summary>
		/// Common.IsELMLite picks which list is checked; TrueForAll stops at the first incomplete
		/// task.
		/// </summary>
		public bool IsFirstTimeSetupComplete => (Common.IsELMLite ? _firstTimeELMLiteSetupTasks : _firstTimeSetupTasks).TrueForAll(t => t.IsTaskComplete);

		public bool IsRunningFirstTimeSetup { get; private set; }

		public async Task RunFirstTimeSetupIfNotComplete()
		{
			// A second call while setup is running returns at once rather than waiting for the
			// first.
			if (IsRunningFirstTimeSetup)
			{
				return;
			}

			IsRunningFirstTimeSetup = true;

			Task taskToCleanup = null;
			// Where is lazy, so each task's IsTaskComplete is read only when it is reached, after
			// earlier tasks have finished.
			foreach (var setupTask in _firstTimeSetupTasks.Where(setupTask => !setupTask.IsTaskComplete))
			{
				if (taskToCleanup != null)
				{
					await taskToCleanup;
				}

				await setupTask.RunTask();

				// Cleanup is started but not awaited here; the spinner is hidden meanwhile, and
				// the next pass or the block below awaits it.
				taskToCleanup = setupTask.CleanupTask();
				await Common.CustomNavigation.HideLoadingSpinner();
			}

			if (taskToCleanup != null)
			{
				await taskToCleanup;
			}

			// Reached only if every task and cleanup completes without throwing; an exception
			// leaves the flag set.
			IsRunningFirstTimeSetup = false;
		}

		/// <summary>
		/// The same flow over the ELM Lite list, without hiding the spinner; it shares
		/// IsRunningFirstTimeSetup with the method above, so neither starts while the other runs.
		/// </summary>
		public async Task RunFirstTimeELMLiteLASetupIfNotComplete()
		{
			if (IsRunningFirstTimeSetup)
			{
				return;
			}

			IsRunningFirstTimeSetup = true;

			Task taskToCleanup = null;
			foreach (var setupTask in _firstTimeELMLiteSetupTasks.Where(setupTask => !setupTask.IsTaskComplete))
			{
				if (taskToCleanup != null)
				{
					await taskToCleanup;
				}

				await setupTask.RunTask();

				taskToCleanup = setupTask.CleanupTask();
			}

			if (taskToCleanup != null)
			{
				await taskToCleanup;
			}

			IsRunningFirstTimeSetup = false;
		}
	}
}
