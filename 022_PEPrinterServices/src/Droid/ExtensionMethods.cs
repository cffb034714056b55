/*
 * Turns a paired or scanned BluetoothDevice into the printer record the rest of the services use.
 * The public DeviceToInformation branches on the radio type. Low-energy devices become a
 * BleGenericPrinterInformation built from the device address. Every other device goes through the
 * generic helper, which also builds a PICL connection context from the MAC address.
 * DeviceToUnknownInformation reuses that helper with the BMP flag forced off. Each call stamps a
 * fresh Guid, so converting the same device twice gives two records with different ids.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views.InputMethods;
using Java.Lang;
using PE.MonitoringEngine;
using PE.PrintServices.Droid;
using CymeNia.Logging;
using System;
using Application = Android.App.Application;
using ExtensionMethods = CymeNia.Common.Framework.ExtensionMethods;

namespace PE.PrinterServices.Droid
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The constraint lets the same body fill BluetoothPrinterInformation or any subclass of
        /// it. The address feeds both MacAddress and the connection context, and the device name
        /// feeds both Name and InitialPrinterName.
        /// </summary>
        internal static T DeviceToInformation<T>(this BluetoothDevice device, string driverName, bool isPiclEnabled, bool isBmpProtocol)
            where T : BluetoothPrinterInformation, new()
        {
            var connectionContext = new DroidBluetoothConnectionContext(device.Address);

            var printerInformation = new T
            {
                Id = Guid.NewGuid(),
                DriverName = driverName,
                MacAddress = device.Address,
                Name = device.Name,
                InitialPrinterName = device.Name,
                PiclConnectionContext = connectionContext,
                IsPiclEnabled = isPiclEnabled,
                IsBmpProtocol = isBmpProtocol
            };

            return printerInformation;
        }

        public static PrinterInformation DeviceToInformation(this BluetoothDevice device, string driverName,
            bool isPiclEnabled, bool isBmpProtocol)
        {
            // Only Le is split off here; Classic, Dual and Unknown types all take the else branch
            // and get a PICL context.
            if (device.Type == BluetoothDeviceType.Le)
            {
                // isPiclEnabled and isBmpProtocol are not applied on this path, and the only
                // address given is the one passed to the constructor.
                var bleInformation = new BleGenericPrinterInformation(device.Address)
                {
                    Name = device.Name,
                    InitialPrinterName = device.Name, 
                    DriverName = driverName,
                    Id = Guid.NewGuid()
                };
                return bleInformation;
            }
            else
            {
                return DeviceToInformation<BluetoothPrinterInformation>(device, driverName, isPiclEnabled,
                    isBmpProtocol);
            }
        }

        public static BluetoothUnknownPrinterInformation DeviceToUnknownInformation(this BluetoothDevice device,
            string driverName, bool isPiclEnabled)
        {
            // Unknown printers are never flagged as BMP protocol, whatever the caller's driver.
            return DeviceToInformation<BluetoothUnknownPrinterInformation>(device, driverName, isPiclEnabled, false);
        }
    }
}
