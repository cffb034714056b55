/*
 * Lifecycle hooks; WifiPrinterServices uses them to register receivers and stop discovery.
 */
namespace PE.PrinterServices.Droid
{
    public interface IActivityLifetimeEventHandler
    {
        void OnPause();
        void OnResume();
        void OnDestroy();
    }
}
