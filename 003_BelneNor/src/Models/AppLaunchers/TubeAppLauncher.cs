/*
 * Launches the editor for the Tube app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class TubeAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.Tube;
    }
}
