using Android.Content;
using Android.Hardware.Usb;
using NurApiDotNet;
using NurApiDotNet.Exceptions;
using System;
using System.Threading;

namespace SoltaLin.NurApi.Android
{
    class NurUSBTransport : NurTransport
    {
        internal const string TransportType = "usb";
        /// <summary>
        /// Each transfer blocks at most 2.5 s, so the read loop checks _continueReading at least
        /// that often.
        /// </summary>
        private const int WriteTimeoutMilliseconds = 2500;
        private const int ReadBufferSize = 4096;
        private const int ReadTimeoutMilliseconds = 2500;

        /// <summary>
        /// Separate locks let a write proceed while a read is blocked in BulkTransfer.
        /// </summary>
        readonly object _readLock = new object();
        readonly object _writeLock = new object();

        private CdcAcmUSBDriver _nurUsbDriver;

        private Context _context;
        private UsbDeviceConnection _deviceConnection;
        private Thread _readingThread;
        private UsbDevice _device;
        private USBDetachedBroadcastReceiver _usbDetachedReceiver;
        private UsbManager _usbManager;
        /// <summary>
        /// Volatile so the reading thread sees the false written by Disconnect on another thread.
        /// </summary>
        private volatile bool _continueReading;
        private byte[] _readBuffer;

        /// <summary>
        /// platformParameters[0] must be an Android Context. Throws if it is missing or the
        /// UsbManager cannot be obtained.
        /// </summary>
        public override void Initialize(object[] platformParameters)
        {
            _context = platformParameters[0] as Context ?? throw new NullReferenceException("Android context is missing, make sure to call NurApiDotNet.Android.Support.Init();");
            _nurUsbDriver = new CdcAcmUSBDriver();
            _readBuffer = new byte[ReadBufferSize];

            _usbManager = _context.GetSystemService(Context.UsbService) as UsbManager;
            if (_usbManager == null)
                throw new NurApiException("Unable to get Android UsbManager from system services.");
        }

        public override void CheckPermissions(Uri uri)
        {
            // The autoconnect URI names no device yet, so there is nothing to check.
            if (uri.ToString().ToLower().StartsWith("usb://autoconnect", StringComparison.OrdinalIgnoreCase))
                return;

            _device = Utils.GetUsbDeviceFromUri(uri, _usbManager);
            // An unresolved URI leaves _device null, and a later Connect then reports Disconnected
            // without opening anything.
            if (_device == null) return;

            if (!_usbManager.HasPermission(_device))
            {
                // Raised before the throw, so listeners learn of the missing permission even if
                // the caller swallows the exception.
                OnTransportPermissionRequired(uri);
                throw new NurApiPermissionException(
                    "No permission to device. Request permission to the device first. Use the USBPermissionHelper static class to check and request usb device permissions.");
            }
        }

        /// <summary>
        /// Returns the byte count, 0 with no connection, or the negative result BulkTransfer gives
        /// on timeout or failure. An exception disconnects from the reading thread itself.
        /// </summary>
        private int ReadAndForwardNurApi()
        {
            int numBytesRead = -1;
            try
            {
                if (_deviceConnection == null)
                    return 0;

                lock (_readLock)
                {
                    numBytesRead = _deviceConnection.BulkTransfer(_nurUsbDriver.ReadEndpoint, _readBuffer, ReadBufferSize,
                        ReadTimeoutMilliseconds);
                    if (numBytesRead > 0)
                    {
                        // _readBuffer is reused by the next transfer, so the receiver must consume
                        // or copy the bytes before returning.
                        OnTransportDataReceived(_readBuffer, numBytesRead);
                    }
                }
            }
            catch (Exception)
            {
                Disconnect();
            }
            return numBytesRead;
        }

        void OnAutoConnectDeviceDiscovered(object sender, NurDeviceDiscoveryEventArgs args)
        {
            if (!args.Visible)
            {
                VLog(() => "[USB Auto Connect]: Device is not visible, cannot proceed to connect.");
                return;
            }

            // Stop discovery.
            NurDeviceDiscovery.Stop(OnAutoConnectDeviceDiscovered);

            // Stop previous connection.
            if (_deviceConnection != null && _device != null)
            {
                Disconnect();
            }

            // Check permissions.
            try
            {
                // Besides checking, this sets _device, which Connect relies on.
                CheckPermissions(args.Uri);
            }
            catch (NurApiPermissionException)
            {
                OnTransportPermissionRequired(args.Uri);
                // Discovery is already stopped, so autoconnect does not retry after a missing
                // permission.
                OnTransportStatusChanged(NurTransportStatus.TransportStateDisconnected);
                VLog(
                    () =>
                        $"[USB Auto Connect]: No permission for discovered device {args.Uri}. Use NurApiUSBDevicePermissionRequest class to request permissions first to the given uri.");
                return;
            }

            Connect(args.Uri);
        }

        /// <summary>
        /// Connect does not resolve the URI itself; it opens the _device left by a prior
        /// CheckPermissions.
        /// </summary>
        public override void Connect(Uri uri)
        {
            
            if (uri.ToString().ToLower().StartsWith("usb://autoconnect"))
            {
                Disconnect();
                NurDeviceDiscovery.Start(OnAutoConnectDeviceDiscovered, TransportType);
                return;
            }

            try
            {
                OnTransportStatusChanged(NurTransportStatus.TransportStateConnecting);
                // Failures, including NurApiException from AttachDriver, are logged and reported
                // as Disconnected rather than rethrown.
                ConnectOnDevice(_device);
            }
            catch (Exception e)
            {
                OnTransportStatusChanged(NurTransportStatus.TransportStateDisconnected);
                ELog(() =>
                    "Error occurred while connecting to USB device. \nStackTrace: " + e.StackTrace + "\nMessage:" +
                    e.Message);
            }
        }

        /// <summary>
        /// The order is: open the connection, claim the interface, register the detach receiver,
        /// start reading, and only then report Connected.
        /// </summary>
        private void ConnectOnDevice(UsbDevice device)
        {
            if (device == null)
            {
                OnTransportStatusChanged(NurTransportStatus.TransportStateDisconnected);
                return;
            }

            _deviceConnection = _usbManager.OpenDevice(device);
            if (_deviceConnection == null)
            {
                OnTransportStatusChanged(NurTransportStatus.TransportStateDisconnected);
                ELog(() => "Unable to open device connection with USB manager.");
                return;
            }

            _nurUsbDriver.AttachDriver(device, _deviceConnection);
            RegisterUsbBroadcastReceivers();
            VLog(() => "Nur USB Driver has been attached successfully.");

            StartReadThread();
            OnTransportStatusChanged(NurTransportStatus.TransportStateConnected);
            VLog(() => "USB Transport has connected to device successfully.");
        }

        private void StartReadThread()
        {
            _readingThread = new Thread(() =>
            {
                while (_continueReading)
                {
                    ReadAndForwardNurApi();
                }
            });
            _readingThread.IsBackground = true;
            // Set before Start so the loop does not exit on its first check.
            _continueReading = true;
            _readingThread.Start();
        }

        private void RegisterUsbBroadcastReceivers()
        {
            // Replaces any earlier receiver so only one detach receiver is registered.
            if (_usbDetachedReceiver != null)
            {
                _context.UnregisterReceiver(_usbDetachedReceiver);
                _usbDetachedReceiver.Dispose();
            }

            _usbDetachedReceiver = new USBDetachedBroadcastReceiver(OnUsbDeviceDetached);

            IntentFilter usbDettachedFilter = new IntentFilter(UsbManager.ActionUsbDeviceDetached);
            _context.RegisterReceiver(_usbDetachedReceiver, usbDettachedFilter);
        }

        public override void Disconnect()
        {
            // Cleared first so the read loop exits after its current transfer.
            _continueReading = false;
            if (_usbDetachedReceiver != null)
            {
                _context.UnregisterReceiver(_usbDetachedReceiver);
                _usbDetachedReceiver = null;
            }
            try
            {
                // Releases the interface while the connection is still open, before Close.
                _nurUsbDriver.DetachDriver(_deviceConnection);
                if (_deviceConnection != null)
                {
                    _deviceConnection.Close();
                    _deviceConnection.Dispose();
                    VLog(() => "De-attached Nur USB device driver.");
                }
                _deviceConnection = null;
                // Joins after closing, which lets a blocked read return; a Disconnect called from
                // the reading thread skips the join.
                var readingThread = _readingThread;
                if (readingThread != null && readingThread != Thread.CurrentThread)
                    readingThread.Join();
            }
            catch (Exception e)
            {
                ELog(() => "Error occurred while disconnecting. \nStackTrace: " + e.StackTrace + "\nMessage:" + e.Message);
            }
            finally
            {
                // _device is cleared, so reconnecting needs a new CheckPermissions to resolve the
                // device again.
                _device = null;
                OnTransportStatusChanged(NurTransportStatus.TransportStateDisconnected);
                VLog(() => "Usb device disconnected.");
            }
        }

        /// <summary>
        /// Returns bytes written or BulkTransfer's negative failure value. With no open connection,
        /// the exception is caught, logged and leads to Disconnect, and 0 is returned.
        /// </summary>
        public override int WriteData(byte[] buffer, int len)
        {
            int numBytesWritten = 0;
            try
            {
                lock (_writeLock)
                {
                    numBytesWritten = _deviceConnection.BulkTransfer(_nurUsbDriver.WriteEndpoint, buffer, len,
                        WriteTimeoutMilliseconds);
                }
            }
            catch (Exception e)
            {
                ELog(() => "USB Write operation stopped unexpectedly. " + e.Message);
                Disconnect();
            }
            return numBytesWritten;
        }

        public override void Dispose()
        {
            Disconnect();
        }

        void OnUsbDeviceDetached(UsbDevice device)
        {
            // If device connection is open and matches with the detached device, close it.
            if (device.DeviceId == _device.DeviceId &&
                GetStatus() == NurTransportStatus.TransportStateConnected)
            {
                VLog(() => "USB Device detached, disconnecting.");
                Disconnect();
            }
        }
    }
}
