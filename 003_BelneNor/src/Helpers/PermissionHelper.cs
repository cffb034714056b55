/*
 * Checks and requests runtime permissions. It also caches the Bluetooth permission object that the
 * platform permission service supplies. A request returns true at once if the permission is
 * already granted and false on iOS if it was denied. Otherwise it may show a rationale before
 * asking the user. Any exception during a request is logged and reported as false.
 */
using BelneNor.ExtensionMethods;
using BelneNor.PlatformDependencies;
using CymeNia.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;
using Application = Microsoft.Maui.Controls.Application;

namespace BelneNor.Helpers
{
	public class PermissionHelper
	{
		private static BasePermission _bluetoothPermission;

		/// <summary>
		/// Resolved lazily: the first read asks the IPermissionService from Common.GetInstance, and
		/// every later read reuses the cached object.
		/// </summary>
		public static BasePermission BluetoothPermission => _bluetoothPermission ??= Common.GetInstance<IPermissionService>().GetBluetoothPermission();

		public static Task<PermissionStatus> GetPermissionStatus<T>(T permission) where T : BasePermission
		{
			return permission.CheckStatusAsync();
		}

		public static async Task<bool> IsBluetoothPermissionGranted()
		{
			// On iOS the status is never queried, so this always returns true there.
			return DeviceInfo.Platform == DevicePlatform.iOS
				   || await BluetoothPermission.CheckStatusAsync() == PermissionStatus.Granted;
		}

		public static async Task<bool> RequestPermission<T>(T permission, string rationale) where T : BasePermission
		{
			try
			{
				var status = await GetPermissionStatus(permission);
				if (status == PermissionStatus.Granted)
				{
					return true;
				}
				else if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS) // Permission has already denied by user earlier and due to iOS limatation can't be enabled back
				{
					return false;
				}

				// The rationale is shown through the app's custom popup when
				// Common.CustomNavigation is set, and through a main page alert when it is not.
				if (Permissions.ShouldShowRationale<Microsoft.Maui.ApplicationModel.LocationWhenInUse>())
				{
					if (Common.CustomNavigation == null)
					{
						await Application.Current.MainPage.DisplayAlert(string.Empty, rationale, "OK".Localize());
					}
					else
					{
						await Common.CustomNavigation.OpenPopupMessage(string.Empty, rationale, "OK".Localize());
					}
				}
				// The final status is read from the request itself, so a user who declines the
				// system prompt yields false.
				status = await permission.RequestAsync();

				return status == PermissionStatus.Granted;
			}
			catch (Exception ex)
			{
				// Failures are logged under the Common type rather than this class.
				ProxyLogger.Instance.Error(typeof(Common), ex, "An error was thrown while attempting to check for permissions");
				return false;
			}
		}
	}
}
