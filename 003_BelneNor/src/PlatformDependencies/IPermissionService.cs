/*
 * Supplies the MAUI permission object used to check or request Bluetooth access.
 */
using Microsoft.Maui.ApplicationModel;

namespace BelneNor.PlatformDependencies
{
    public interface IPermissionService
    {
        Permissions.BasePermission GetBluetoothPermission();
    }
}
