/*
 * Launches the editor for the PatchPanel app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class PatchPanelAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.PatchPanel;
    }
}
