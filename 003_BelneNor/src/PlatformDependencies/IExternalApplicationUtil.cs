/*
 * Opens device settings screens, and starts an email asynchronously, returning the outcome as a
 * StartEmailResult.
 */
namespace BelneNor.PlatformDependencies
{
    public interface IExternalApplicationUtil
    {
        void LaunchNetworkSettings();

        void LaunchWifiSettings();

        void LaunchBluetoothSettings();

        void LaunchSettings();

        Task<StartEmailResult> StartEmail(string emailBody);
    }
}
