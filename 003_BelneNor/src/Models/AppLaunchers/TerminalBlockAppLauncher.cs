/*
 * Launches the editor for the TerminalBlock app type through BaseAppLauncher's shared flow.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    internal class TerminalBlockAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.TerminalBlock;
    }
}
