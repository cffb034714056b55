namespace BelneNor.Models.AppLaunchers
{
    /// <summary>
    /// Interface for App Launchers.
    /// </summary>
    interface IAppLauncher
    {
        /// <summary>
        /// The optional flag defaults to false; callers pass true only to force graphics mode.
        /// </summary>
        Task LaunchAppAsync(bool forceGraphicsMode = false);
    }
}
