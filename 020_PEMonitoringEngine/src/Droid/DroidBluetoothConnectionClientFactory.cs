/*
 * Creates DroidBluetoothConnectionClient instances bound to the Android application context given
 * at construction, which each client uses to reach the Bluetooth system service. CanCreateClient
 * accepts only DroidBluetoothConnectionContext, the type the client's constructor casts to, so
 * calling it first avoids an InvalidCastException in CreateConnectionClient.
 */
using Android.Bluetooth;

namespace PE.MonitoringEngine.Droid
{
    /// <summary>
    /// Droid implementation of IConnectionClientFactory
    /// </summary>
    public class DroidBluetoothConnectionClientFactory : IConnectionClientFactory
    {
        private readonly Android.Content.Context _applicationContext;

        public DroidBluetoothConnectionClientFactory(Android.Content.Context applicationContext) 
        {
            _applicationContext = applicationContext;
        }

        public bool CanCreateClient(ConnectionContext connectionContext)
        {
            return connectionContext is DroidBluetoothConnectionContext;
        }

        public ConnectionClient CreateConnectionClient(ConnectionContext connectionContext, bool isPiclEnabled)
        {
            return new DroidBluetoothConnectionClient(_applicationContext, connectionContext, isPiclEnabled);
        }
    }
}
