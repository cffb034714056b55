/*
 * Launches the editor for the CableWrap app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    public class CableWrapAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.CableWrap;
    }
}
