/*
 * Reports one fixed integrated-reader URI on every periodic check. There is no scanning, so start
 * and stop do nothing; NurNidAndroidIntegratedTransport connects the int URI.
 */
using System;

namespace NurApiDotNet.Android
{
    public class NurDeviceDiscovery_NidAndroidIntegrated : NurDeviceDiscoveryRefCounted
    {
        public NurDeviceDiscovery_NidAndroidIntegrated()
        {
            Scheme = NurNidAndroidIntegratedTransport.TransportType;
        }

        public override void PeriodicCheck()
        {
            var uri = new Uri($"{NurNidAndroidIntegratedTransport.TransportType}://integrated_reader?name=Integrated reader");
            var dda = new NurDeviceDiscoveryEventArgs
            {
                Uri = uri,
                Visible = true
            };

            OnDeviceDiscoveryEvent(dda);
        }

        protected override void StartInternal()
        {
        }

        protected override void StopInternal()
        {
        }
    }
}
