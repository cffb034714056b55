/*
 * Launches the editor for the Slide app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class SlideAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.Slide;
    }
}
