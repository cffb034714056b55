/*
 * Adapts Android's NSD discovery callbacks to C# events and tracks whether a browse session is
 * live. The start callback sets IsDiscoveryRunning. The stop callback clears it and then raises
 * DiscoveryStoppedEvent. Found services are passed on through ServiceFoundEvent. Lost services and
 * start or stop failures are only logged.
 */
using Android.Content;
using Android.Net.Nsd;
using Android.Runtime;
using Java.Lang;
using CymeNia.Logging;
using System;

namespace PE.PrinterServices.Droid
{
    internal class NetworkServiceDiscoveryListener : Java.Lang.Object, NsdManager.IDiscoveryListener
    {
        public event EventHandler DiscoveryStoppedEvent;
        public event EventHandler<NsdServiceInfo> ServiceFoundEvent;

        /// <summary>
        /// StopPrinterDiscovery reads this to decide whether StopServiceDiscovery may be called for
        /// this listener.
        /// </summary>
        public bool IsDiscoveryRunning { get; private set; }

        public void OnDiscoveryStarted(string serviceType)
        {
            ProxyLogger.Instance.Debug(GetType(), "Wifi IDiscoveryListener started");
            IsDiscoveryRunning = true;
        }

        public void OnDiscoveryStopped(string serviceType)
        {
            // Cleared before the event is raised, because the handler in WifiPrinterServices
            // disposes this listener and drops its reference.
            IsDiscoveryRunning = false;
            ProxyLogger.Instance.Debug(GetType(), "Wifi IDiscoveryListener stopped");

            DiscoveryStoppedEvent?.Invoke(this, EventArgs.Empty);
        }

        public void OnServiceFound(NsdServiceInfo serviceInfo)
        {
            ProxyLogger.Instance.Debug(GetType(), "Wifi IDiscoveryListener service found: " + serviceInfo.ServiceName);

            ServiceFoundEvent?.Invoke(this, serviceInfo);
        }

        public void OnServiceLost(NsdServiceInfo serviceInfo)
        {
            ProxyLogger.Instance.Debug(GetType(),
                "Wifi IDiscoveryListener service lost for service " + serviceInfo.ServiceName);
        }

        /// <summary>
        /// No state changes on a failed start: IsDiscoveryRunning stays false and no stop event is
        /// raised.
        /// </summary>
        public void OnStartDiscoveryFailed(string serviceType, [GeneratedEnum] NsdFailure errorCode)
        {
            ProxyLogger.Instance.Debug(GetType(),
                $"Wifi IDiscoveryListener start discovery failed with error: {errorCode}");
        }

        public void OnStopDiscoveryFailed(string serviceType, [GeneratedEnum] NsdFailure errorCode)
        {
            ProxyLogger.Instance.Debug(GetType(), "Wifi IDiscoveryListener stop discovery failed");
        }
    }
}
