/*
 * Registers the Android BLE and USB transports and their device discoveries once per process. It
 * also stores the Context that other code reads, such as the USB permission request.
 */
using System;
using Android.Content;
using SoltaLin.NurApi.Android;

namespace NurApiDotNet.Android
{
    public static class Support
    {
        public static bool InitDone { get; private set; }
        internal static Context AndroidContext { get; private set; }

        public static void Init(Context context)
        {
            // Later calls return at once, even when given a different context.
            if (InitDone)
                return;
            if (context == null)
                throw new ArgumentNullException("Cannot initialize Android support, context cannot be null.");
            AndroidContext = context;

            // BLE
            InitBLE(context);

            // USB
            InitUSB(context);
            

            InitDone = true;
        }

        private static void InitUSB(Context context)
        {
            NurTransportRegistry.Add("usb", typeof(NurUSBTransport), context);

            // Discovery
            NurDeviceDiscoveryRegistry.Add(new NurDeviceDiscovery_USB(context));
        }

        private static void InitBLE(Context context)
        {
            NurTransportRegistry.Add("ble", typeof(NurBleTransport), context);

            // Discovery
            NurDeviceDiscoveryRegistry.Add(new NurDeviceDiscovery_Ble(context));

            // The integrated transport and its discovery are registered only when the device
            // manufacturer string matches.
            string manufacturer = global::Android.OS.Build.Manufacturer.ToLower();
            if ((manufacturer.Contains("soltalin") || (manufacturer.Contains("soltalin"))))
            {
                NurTransportRegistry.Add("int", typeof(NurNidAndroidIntegratedTransport), context);
                NurDeviceDiscoveryRegistry.Add(new NurDeviceDiscovery_NidAndroidIntegrated());
            }

        }
    }
}
