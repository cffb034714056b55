using Android.Content;
using Android.Net.Nsd;
using Android.Runtime;
using Java.Lang;
using CymeNia.Logging;
using System;

namespace PE.PrinterServices.Droid
{
    /// <summary>
    /// Turns NSD resolve callbacks into events. A failure passes on only the error code; a success
    /// passes on the resolved NsdServiceInfo.
    /// </summary>
    internal class NetworkServiceDiscoveryResolveListener : Java.Lang.Object, NsdManager.IResolveListener
    {
        public event EventHandler<NsdServiceInfo> ServiceResolvedEvent;
        public event EventHandler<NsdFailure> ServiceResolveFailedEvent;

        public void OnResolveFailed(NsdServiceInfo serviceInfo, [GeneratedEnum] NsdFailure errorCode)
        {
            ProxyLogger.Instance.Debug(GetType(),
                $"Wifi IResolveListener resolve for service {serviceInfo.ServiceName} failed with error {errorCode}");

            // The subscriber in WifiPrinterServices retries the resolve on AlreadyActive.
            ServiceResolveFailedEvent?.Invoke(this, errorCode);
        }

        public void OnServiceResolved(NsdServiceInfo serviceInfo)
        {
            // The host is only logged when present, but the event below is raised either way, so
            // subscribers may receive a null Host.
            if (serviceInfo.Host != null)
            {
                ProxyLogger.Instance.Debug(GetType(),
                    $"Wifi IResolveListener resolved service {serviceInfo.ServiceName} at host {serviceInfo.Host.HostAddress ?? serviceInfo.Host.HostName} on port {serviceInfo.Port}");
            }

            ServiceResolvedEvent?.Invoke(this, serviceInfo);
        }
    }
}
