/*
 * Launches the editor for the Custom app type; its analytics category records free-form or
 * text-row mode.
 */
using BelneNor.Models.AppDefaults;

namespace BelneNor.Models.AppLaunchers
{
    public class CustomAppLauncher : BaseAppLauncher
    {
        protected override AppType ApplicationType => AppType.Custom;
    }
}
