using Android.Bluetooth;
using Android.Content.PM;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using CymeNia.Logging;
using System.Collections.Generic;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;

namespace BelneNor.Droid.PlatformDependencies
{
    public class PermissionService : BelneNor.PlatformDependencies.IPermissionService
    {
        /// <summary>
        /// API 31 (Android 12) introduced the Bluetooth scan and connect runtime permissions;
        /// earlier versions gate discovery behind location.
        /// </summary>
        public Permissions.BasePermission GetBluetoothPermission()
        {
            //Android version 12+
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 31)
                return new BluetoothPermission();
            else
                return new Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse(); //Use location for bluetooth on lower version
        }

        class BluetoothPermission : Microsoft.Maui.ApplicationModel.BasePlatformPermission
        {
            /// <summary>
            /// All three permissions are runtime grants, so each one is requested from the user.
            /// </summary>
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
           {
               // Permission to use Bluetooth Scan (Printer Discovery)
               (global::Android.Manifest.Permission.BluetoothScan, true),
               // Permission to use Bluetooth to connect to currently paired printers.
               (global::Android.Manifest.Permission.BluetoothConnect, true),
               // Android need to access COARSE (or FINE) location to discover new Bluetooth devices.
               (global::Android.Manifest.Permission.AccessCoarseLocation, true),
           }.ToArray();
        }
    }
}
