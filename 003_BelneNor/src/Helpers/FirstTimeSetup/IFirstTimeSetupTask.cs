/*
 * Defines a setup step with a completion flag and asynchronous run and cleanup methods.
 */
namespace BelneNor.Helpers.FirstTimeSetup
{
    public interface IFirstTimeSetupTask
    {
        bool IsTaskComplete { get; }

        Task RunTask();

        Task CleanupTask();
    }
}
