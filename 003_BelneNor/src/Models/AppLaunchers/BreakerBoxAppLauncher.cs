/*
 * Launches the editor for the BreakerBox app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class BreakerBoxAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.BreakerBox;
    }
}
