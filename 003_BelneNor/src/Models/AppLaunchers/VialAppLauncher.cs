/*
 * Launches the editor for the Vial app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    public class VialAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.Vial;
    }
}
