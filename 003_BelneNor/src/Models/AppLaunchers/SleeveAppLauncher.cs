/*
 * Launches the editor for the CableWrapSleeve app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class SleeveAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.CableWrapSleeve;
    }
}
