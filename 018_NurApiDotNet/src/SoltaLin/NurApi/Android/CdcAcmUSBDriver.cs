/*
 * Finds the CDC data interface of a USB device, claims it and records its bulk IN and bulk OUT
 * endpoints for the transport to read and write. AttachDriver must follow opening a
 * UsbDeviceConnection. DetachDriver releases the interface and clears the endpoints.
 */
using System;
using Android.Hardware.Usb;
using NurApiDotNet;

namespace SoltaLin.NurApi.Android
{
    sealed class CdcAcmUSBDriver
    {
        public UsbEndpoint WriteEndpoint { get; private set; }
        public UsbEndpoint ReadEndpoint { get; private set; }

        private UsbInterface _usbInterface;

        /// <summary>
        /// Throws NurApiException when no interface is found, the claim fails, or either endpoint
        /// is missing. Passing true forces the claim, detaching a kernel driver if one holds the
        /// interface.
        /// </summary>
        public void AttachDriver(UsbDevice device, UsbDeviceConnection deviceConnection)
        {
            _usbInterface = GetUsbInterface(device);
            if (_usbInterface == null)
            {
                throw new NurApiException($"USB driver failed to retrieve USB interface for device with ID {device.DeviceId}.");
            }
            if (!deviceConnection.ClaimInterface(_usbInterface, true))
            {
                throw new NurApiException($"USB driver cannot claim device's interface.");
            }
            AssignBulkInOutEndpoints();
        }

        /// <summary>
        /// If several bulk endpoints share a direction, the last one scanned is kept.
        /// </summary>
        private void AssignBulkInOutEndpoints()
        {
            int endpointCount = _usbInterface.EndpointCount;
            for (int i = 0; i < endpointCount; i++)
            {
                var endpoint = _usbInterface.GetEndpoint(i);
                if (endpoint.Type == UsbAddressing.XferBulk)
                {
                    if (endpoint.Direction == UsbAddressing.In) // 128
                    {
                        ReadEndpoint = endpoint;
                    }
                    if (endpoint.Direction == UsbAddressing.Out) // 0
                    {
                        WriteEndpoint = endpoint;
                    }
                }
            }
            if (ReadEndpoint == null || WriteEndpoint == null)
            {
                throw new NurApiException("Usb driver cannot assign write or read endpoint for the given device.");
            }
        }

        /// <summary>
        /// Prefers the first interface of class CdcData. Otherwise it falls back to index 1 when
        /// there are at least two interfaces. For example, a single-interface device without a
        /// CdcData class yields null, and AttachDriver throws.
        /// </summary>
        private UsbInterface GetUsbInterface(UsbDevice device)
        {
            int interfaceCount = device.InterfaceCount;
            for (int i = 0; i < interfaceCount; i++)
            {
                if (device.GetInterface(i).InterfaceClass == UsbClass.CdcData)
                {
                    return device.GetInterface(i);
                }
            }
            return interfaceCount < 2 ? null : device.GetInterface(1);
        }

        /// <summary>
        /// Endpoints are cleared first. A null connection only clears state, and errors from
        /// ReleaseInterface are ignored.
        /// </summary>
        public void DetachDriver(UsbDeviceConnection deviceConnection)
        {
            WriteEndpoint = null;
            ReadEndpoint = null;
            try
            {
                if (deviceConnection != null)
                {
                    deviceConnection.ReleaseInterface(_usbInterface);
                }
            }
            catch (Exception) { }

            _usbInterface = null;
        }
    }
}
