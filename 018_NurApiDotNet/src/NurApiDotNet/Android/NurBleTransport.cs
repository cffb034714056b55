/*
 * Carries a byte stream to and from a reader over Bluetooth LE through a UART-style GATT service.
 * Outgoing bytes are queued in a ring buffer and written to the RX characteristic 20 bytes at a
 * time, with each next chunk sent from the previous write's completion callback; notifications on
 * the TX characteristic are passed up as received data. Connect opens GATT at once for a bonded
 * device, or otherwise waits for the shared BLE scanner to report the address. The link reports
 * Connected only after service discovery and notification setup succeed. A 3 s discovery watchdog,
 * RSSI polling every 5 s and one idempotent Disconnect tie the states together. Work is split
 * between the main looper (ConnectGatt, DiscoverServices) and a background handler thread
 * (retries, disconnects, status).
 */
using System;
using System.Linq;
using SoltaLin;
using SoltaLin.NurApi;
using Android.Content;
using Android.Bluetooth;
using Android.Runtime;

using Java.Util;
using Android.OS;
using Android.Util;

namespace NurApiDotNet.Android
{
    public class NurBleTransport : NurTransport
    {
        public static string TAG = "NurBleTransport";

        /// <summary>
        /// Scheme this transport is registered under; it matches the scheme of the URIs built by
        /// the BLE discovery.
        /// </summary>
        public const string TransportType = "ble";

        public static UUID TX_POWER_UUID = UUID.FromString("00001804-0000-1000-8000-00805f9b34fb");
        public static UUID TX_POWER_LEVEL_UUID = UUID.FromString("00002a07-0000-1000-8000-00805f9b34fb");
        public static UUID CCCD = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        public static UUID FIRMWARE_REVISON_UUID = UUID.FromString("00002a26-0000-1000-8000-00805f9b34fb");
        public static UUID DIS_UUID = UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");

        //RX service UUID
        public static UUID RX_SERVICE_UUID = UUID.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e");

        //RX characteristic UUID, used to send data to peripheral
        public static UUID RX_CHAR_UUID = UUID.FromString("6e400002-b5a3-f393-e0a9-e50e24dcca9e");

        //TX characteristic UUID, receiving is done using Nortifications
        public static UUID TX_CHAR_UUID = UUID.FromString("6e400003-b5a3-f393-e0a9-e50e24dcca9e");


        private BluetoothManager mBluetoothManager;
        private BluetoothAdapter mBluetoothAdapter;
        /// <summary>
        /// Current GATT connection. It is only replaced or cleared under mBluetoothGattLock, and
        /// every callback compares against it so that events from an older connection are ignored.
        /// </summary>
        private BluetoothGatt mBluetoothGatt;
        private Context mContext;
        private string mAddr;

        /// <summary>
        /// True while a characteristic write has been issued and its completion has not yet been
        /// handled; WriteData only starts a write itself when this is false.
        /// </summary>
        private volatile bool mTxActive;
        /// <summary>
        /// Consecutive refusals by WriteCharacteristic. It is reset on success and on Connect, and
        /// when it reaches 20 the link is dropped.
        /// </summary>
        private volatile int mTxFailCount;
        /// <summary>
        /// Set by Disconnect so its work runs once per connection; Connect clears it again.
        /// </summary>
        private volatile bool mClosed;
        /// <summary>
        /// Set by Dispose and never cleared here; it stops callbacks, discovery matches and further
        /// sends.
        /// </summary>
        private volatile bool mDisposed;

        private object mBluetoothGattLock = new object();

        private Handler mUiThreadHandler;
        private Handler mHandler;

        /// <summary>
        /// Static, so every transport instance shares one background looper thread, created by the
        /// first Initialize.
        /// </summary>
        private static HandlerThread mHandlerThread;

        private BluetoothGattService mRxService = null;

        private BluetoothGattCharacteristic mTxChar = null;
        private BluetoothGattCharacteristic mRxChar = null;

        /// <summary>
        /// Milliseconds between RSSI reads while connected.
        /// </summary>
        private const int mCheckRemoteRssiInterval = 5000;

        /// <summary>
        /// Outgoing bytes waiting to be written, with 4096 bytes of capacity; guarded by locking
        /// the buffer object itself.
        /// </summary>
        private NurRingBuffer mTxBuf = new NurRingBuffer(4096);

        /// <summary>
        /// Forwards Android GATT events to the owning transport and drops any event whose
        /// connection is not the transport's current one.
        /// </summary>
        class LocalBluetoothGattCallback : BluetoothGattCallback
        {
            NurBleTransport transport;

            public LocalBluetoothGattCallback(NurBleTransport tr)
            {
                this.transport = tr;
            }

            /// <summary>
            /// Returns false once the transport is disposed, or when gatt is not the current
            /// connection, for example after Disconnect set it to null or a newer ConnectGatt
            /// replaced it.
            /// </summary>
            private bool CheckTransport(BluetoothGatt gatt)
            {
                if (transport == null)
                    return false;

                if (transport.mDisposed)
                    return false;

                lock (transport.mBluetoothGattLock)
                {
                    if (transport.mBluetoothGatt != gatt) // lock check
                        return false;
                }

                return true;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
            {
                if (!CheckTransport(gatt)) return;

                base.OnConnectionStateChange(gatt, status, newState);
                transport.BluetoothGattCallback_OnConnectionStateChange(gatt, status, newState);
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
            {
                if (!CheckTransport(gatt)) return;
                transport.BluetoothGattCallback_OnServicesDiscovered(gatt, status);
            }

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                if (!CheckTransport(gatt)) return;
                transport.BluetoothGattCallback_OnCharacteristicRead(gatt, characteristic, status);
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
            {
                if (!CheckTransport(gatt)) return;
                base.OnCharacteristicWrite(gatt, characteristic, status);
                transport.BluetoothGattCallback_OnCharacteristicWrite(gatt, characteristic, status);
            }
            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                if (!CheckTransport(gatt)) return;
                transport.BluetoothGattCallback_OnCharacteristicChanged(gatt, characteristic);
            }

            public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
            {
                if (!CheckTransport(gatt)) return;
                base.OnReadRemoteRssi(gatt, rssi, status);
                transport.BluetoothGattCallback_OnReadRemoteRssi(gatt, rssi, status);
            }

            public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
            {
                if (!CheckTransport(gatt)) return;
                base.OnMtuChanged(gatt, mtu, status);
                transport.BluetoothGattCallback_OnMtuChanged(gatt, mtu, status);
            }
        }

        /// <summary>
        /// Must run before Connect. It expects the Android Context as the first platform parameter
        /// and throws if the Bluetooth manager or adapter is unavailable. It also initializes the
        /// shared BLE scanner, because connecting to a non-bonded device depends on its discovery
        /// events.
        /// </summary>
        public override void Initialize(object[] platformParameters)
        {
            base.Initialize(platformParameters);

            if (mHandlerThread == null)
            {
                mHandlerThread = new HandlerThread("NurBleTransport");
                mHandlerThread.Start();
            }

            // new Handler(), called from NurApiAsync constructor, tries to get our Looper and fails (no looper for that thread)
            // We have to use a different constructor here.
            mHandler = new Handler(mHandlerThread.Looper);
            // Main-thread handler, used for the ConnectGatt and DiscoverServices calls.
            mUiThreadHandler = new Handler(Looper.MainLooper);

            mContext = platformParameters[0] as Context;
            mAddr = "";

            if (mBluetoothManager == null)
            {
                mBluetoothManager = (BluetoothManager)mContext.GetSystemService(Context.BluetoothService);
                if (mBluetoothManager == null)
                    throw new System.Exception("Unable to initialize BluetoothManager");
            }

            mBluetoothAdapter = mBluetoothManager.Adapter;
            if (mBluetoothAdapter == null)
                throw new System.Exception("Unable to obtain a BluetoothAdapter");

            if (!BleScanner.IsInitialized())
                BleScanner.Init(mContext);
        }

        /// <summary>
        /// Queues the data and returns Len at once; the actual send happens asynchronously.
        /// </summary>
        public override int WriteData(byte[] Buffer, int Len)
        {
            lock (mTxBuf)
            {
                mTxBuf.Write(Buffer, Len);
                // A write in flight sends the queued bytes from its completion callback.
                if (mTxActive)
                    return Len;
            }

            // No write was in flight, so the chain starts here; the write-completion callback
            // keeps it going.
            WriteRXCharacteristic();

            return Len;
        }

        /// <summary>
        /// Sends the next chunk of at most 20 bytes and removes it from the queue only after
        /// WriteCharacteristic accepts it. Example: 45 queued bytes go out as 20, 20 and 5, each
        /// after the previous write completes. A call with an empty queue clears mTxActive, which
        /// ends the chain.
        /// </summary>
        private void WriteRXCharacteristic()
        {
            BluetoothGatt gatt;

            // The reference is copied under its lock so Disconnect cannot swap it mid-read; the
            // copy is then used outside that lock.
            lock (mBluetoothGattLock)
                gatt = mBluetoothGatt;

            lock (mTxBuf)
            {
                int wlen = mTxBuf.GetCount();
                if (wlen == 0 || mDisposed)
                {
                    mTxActive = false;
                    return;
                }
                if (wlen > 20) wlen = 20;

                byte[] DataToSend = new byte[wlen];
                // Peek leaves the bytes queued, so a refused write retries the same chunk.
                mTxBuf.Peek(DataToSend);

                mRxChar.SetValue(DataToSend);
                mTxActive = true;

                // A false return means the write was not started. The same chunk is retried after
                // 100 ms, for up to 19 retries in a row.
                if (!gatt.WriteCharacteristic(mRxChar))
                {
                    mTxActive = false;
                    mTxFailCount++;
                    ELog(() => $"WriteRXCharacteristic() ERROR, TxFailCount {mTxFailCount}");

                    if (mTxFailCount < 20)
                    {
                        mHandler.PostDelayed(WriteRXCharacteristic, 100);
                    }
                }
                else
                {
                    mTxFailCount = 0;
                    mTxBuf.DiscardBytes(DataToSend.Length);
                    OnTransportDataWritten(DataToSend, DataToSend.Length);
                }
            }

            // The 20th consecutive refusal drops the connection; Disconnect is posted to the
            // handler thread rather than run from here.
            if (mTxFailCount >= 20)
                mHandler.Post(() =>
                {
                    Disconnect();
                });
        }

        /// <summary>
        /// Looks up the device and opens GATT over LE without auto-connect; throws if the device
        /// lookup returns null.
        /// </summary>
        private void ConnectInternal(string address)
        {
            global::Android.Util.Log.Debug(TAG, "ConnectInternal() " + address);
            BluetoothDevice device = mBluetoothAdapter.GetRemoteDevice(address);

            if (device == null)
                throw new Exception("Device '" + address + "' not found. Unable to connect");

            global::Android.Util.Log.Debug(TAG, "Trying to create a new connection to " + address);

            // ConnectGatt runs on the main looper. The new connection is stored under the lock so
            // that callbacks can match it.
            mUiThreadHandler.Post(() =>
            {
                var localCallback = new LocalBluetoothGattCallback(this);

                BluetoothGatt createdGatt;

                createdGatt = device.ConnectGatt(mContext, false, localCallback, transport: BluetoothTransports.Le);
                lock (mBluetoothGattLock)
                {
                    mBluetoothGatt = createdGatt;
                    global::Android.Util.Log.Debug(TAG, "ConnectGatt: " + createdGatt.Device.Address + " = " + mBluetoothGatt.GetHashCode().ToString());
                }
            });

        }

        /// <summary>
        /// Bonded devices are connected at once. Otherwise the transport subscribes to scanner
        /// results and connects when the address appears in NurBleTransport_DeviceDiscoveryEvent;
        /// mDiscoveryEventEnabled keeps the handler from being subscribed twice.
        /// </summary>
        public void ConnectGatt(string address)
        {
            BluetoothDevice device = mBluetoothAdapter.GetRemoteDevice(address);
            if ((device != null) && (device.BondState != Bond.None))
            {
                VLog(() => "Started bonded device connect");
                ConnectInternal(address);
            }
            else
            {
                VLog(() => "Started device '" + address + "' scan");
                lock (this)
                {
                    if (!mDiscoveryEventEnabled)
                    {
                        BleScanner.DeviceDiscoveryEvent += NurBleTransport_DeviceDiscoveryEvent;
                        mDiscoveryEventEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the MAC from the URI authority, resets the per-connection state and starts
        /// connecting; the outcome arrives later as status changes.
        /// </summary>
        public override void Connect(Uri uri)
        {
            lock (this)
            {
                if (mDisposed)
                    throw new ObjectDisposedException("NurBleTransport disposed");

                if (mBluetoothAdapter == null)
                    throw new System.Exception("BluetoothAdapter not initialized");

                try
                {
                    byte[] addrBytes = NurApi.HexStringToBin(uri.Authority);
                    if (addrBytes.Length != 6)
                        throw new Exception("BLE uri mac not 6 bytes long");

                    // The address is rebuilt with ':' separators and uppercased so it compares
                    // against the uppercased device address in
                    // NurBleTransport_DeviceDiscoveryEvent.
                    mAddr = NurApi.BinToHexString(addrBytes, ":").ToUpper();
                }
                catch (Exception ex)
                {
                    // Any parse failure, including the length check above, is rethrown as a single
                    // invalid-URI exception.
                    throw new System.Exception("Invalid BLE uri, exception " + ex.ToString());
                }

                mClosed = false;
                mTxFailCount = 0;
                mTxActive = false;
                // Leftover bytes from an earlier connection must not be sent on the new one.
                mTxBuf.Reset();
                OnTransportStatusChanged(NurTransportStatus.Connecting);
                ConnectGatt(mAddr);
            }
        }

        /// <summary>
        /// Only the first call after Connect does any work. It cancels the discovery watchdog and
        /// every pending main-thread post, so a queued ConnectGatt or DiscoverServices won't run.
        /// It then unsubscribes from scanning, closes and releases the GATT connection, empties the
        /// send queue and reports Disconnected.
        /// </summary>
        public override void Disconnect()
        {
            lock (this)
            {
                if (mClosed)
                    return;

                mClosed = true;

                mHandler.RemoveCallbacks(DiscoverServicesJamCheck);
                mUiThreadHandler.RemoveCallbacksAndMessages(null);

                if (mBluetoothAdapter == null)
                {
                    Log.Error(TAG, "BluetoothAdapter not initialized");
                    return;
                }

                if (mDiscoveryEventEnabled)
                {
                    BleScanner.DeviceDiscoveryEvent -= NurBleTransport_DeviceDiscoveryEvent;
                    mDiscoveryEventEnabled = false;
                }

                lock (mBluetoothGattLock)
                {
                    if (mBluetoothGatt != null)
                    {
                        Log.Debug(TAG, "BluetoothGatt disconnect: " + mBluetoothGatt.GetHashCode().ToString());
                        mBluetoothGatt.Disconnect();
                        mBluetoothGatt.Close();
                        mBluetoothGatt.Dispose();
                        // Once this field is null, CheckTransport drops late callbacks from this
                        // connection and CheckRemoteRssi stops polling.
                        mBluetoothGatt = null;
                        GC.Collect();
                    }
                }

                mTxBuf.Reset();
                OnTransportStatusChanged(NurTransportStatus.Disconnected);
            }
        }


        private bool mDiscoveryEventEnabled = false;

        /// <summary>
        /// Scan match for a non-bonded device that is being connected. On the first result with the
        /// wanted address it unsubscribes and opens GATT; if connecting throws, the transport is
        /// closed.
        /// </summary>
        private void NurBleTransport_DeviceDiscoveryEvent(object sender, global::Android.Bluetooth.LE.ScanResult scanResult)
        {
            BluetoothDevice device = scanResult.Device;
            if (mClosed || mDisposed)
                return;
            if (device.Address.ToUpper().Equals(mAddr))
            {
                global::Android.Util.Log.Debug(TAG, "OnBleDeviceFound() ADDR MATCH; status " + GetStatus().ToString());
                try
                {
                    lock (this)
                    {
                        BleScanner.DeviceDiscoveryEvent -= NurBleTransport_DeviceDiscoveryEvent;
                        mDiscoveryEventEnabled = false;
                    }
                    ConnectInternal(device.Address);
                }
                catch (Exception ex)
                {
                    ELog(() => "Could not connect to '" + device.Address + "', exception " + ex.ToString());
                    Disconnect();
                }
            }
        }

        public override void Dispose()
        {
            // Set first, so that callbacks and scan results arriving during teardown are ignored.
            mDisposed = true;
            Disconnect();
            mHandler.Dispose();
            lock (this)
            {
                if (mDiscoveryEventEnabled)
                {
                    mDiscoveryEventEnabled = false;
                    BleScanner.DeviceDiscoveryEvent -= NurBleTransport_DeviceDiscoveryEvent;
                }
            }
        }

        //  ub-transport callbacks 

        private void BluetoothGattCallback_OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            // On Connected, waits 300 ms on the main looper, then arms a 3 s watchdog and starts
            // service discovery; any watchdog left from before is cancelled first. On
            // Disconnected, the transport is closed from the handler thread.
            VLog(() => "BluetoothGattCallback_OnConnectionStateChange() status " + status.ToString() + ", newState " + newState.ToString());

            if (mClosed)
            {
                ELog(() => "Connection already closed?!");
                return;
            }

            if (newState == ProfileState.Connected)
            {
                global::Android.Util.Log.Debug(TAG, "Connected: " + gatt.GetHashCode().ToString());
                mHandler.RemoveCallbacks(DiscoverServicesJamCheck);
                mUiThreadHandler.PostDelayed(() =>
                {
                    try
                    {
                        Log.Warn(TAG, "Call DiscoverServices");
                        mHandler.PostDelayed(DiscoverServicesJamCheck, 3000);
                        gatt.DiscoverServices();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(TAG, "DiscoverServices ex " + ex.Message);
                    }
                }, 300);
            }
            else if (newState == ProfileState.Disconnected)
            {
                mHandler.PostDelayed(() =>
                {
                    Disconnect();
                }, 1);
            }
            else
            {
                ELog(() => "State not handled");
            }
        }

        /// <summary>
        /// The link only counts as connected once the UART service, both characteristics and the
        /// notification descriptor write have all succeeded; otherwise the connection is closed. A
        /// failed discovery status also closes it.
        /// </summary>
        private void BluetoothGattCallback_OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            lock (this)
            {
                // Discovery has answered, so the jam watchdog is no longer needed.
                mHandler.RemoveCallbacks(DiscoverServicesJamCheck);

                VLog(() => "BluetoothGattCallback_OnServicesDiscovered() status " + status.ToString());
                if (status == GattStatus.Success)
                {
                    mRxService = mBluetoothGatt.GetService(RX_SERVICE_UUID);
                    if (mRxService != null)
                    {
                        mTxChar = mRxService.GetCharacteristic(TX_CHAR_UUID);
                        mRxChar = mRxService.GetCharacteristic(RX_CHAR_UUID);
                    }
                    else
                    {
                        mTxChar = mRxChar = null;
                    }

                    if ((mRxService != null) && (mTxChar != null) && (mRxChar != null) &&
                        EnableTXNotification(gatt))
                    {
                        VLog(() => "BLE fully connected");
                        // Connected is reported from the handler thread, and RSSI polling starts
                        // after one interval.
                        mHandler.Post(() =>
                        {
                            OnTransportStatusChanged(NurTransportStatus.Connected);
                        });
                        mHandler.PostDelayed(CheckRemoteRssi, mCheckRemoteRssiInterval);
                    }
                    else
                    {
                        mHandler.PostDelayed(() =>
                        {
                            Disconnect();
                        }, 1);
                    }
                }
                else
                {
                    mHandler.PostDelayed(() =>
                    {
                        Disconnect();
                    }, 1);
                }
            }
        }

        private void BluetoothGattCallback_OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                // A direct read of the TX characteristic is handled like a notification.
                if (TX_CHAR_UUID.Equals(characteristic.Uuid))
                {
                    byte[] TXData = characteristic.GetValue();
                    OnTransportDataReceived(TXData, TXData.Length);
                }
            }
            else
            {
                global::Android.Util.Log.Error(TAG, "OnCharacteristicRead FAIL " + status.ToString());
            }
        }

        private void BluetoothGattCallback_OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            // Completions are ignored when no send is in flight or after close. On success the
            // next chunk is sent; on failure mTxActive is cleared, so the next WriteData starts
            // sending again.
            if (!mTxActive || mClosed)
                return;

            if (status == GattStatus.Success)
            {
                WriteRXCharacteristic();
            }
            else
            {
                mTxActive = false;
                ELog(() => "BluetoothGattCallback_OnCharacteristicWrite() status " + status.ToString());
            }
        }

        private void BluetoothGattCallback_OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // Each TX notification payload is passed up as received data.
            if (TX_CHAR_UUID.Equals(characteristic.Uuid))
            {
                byte[] TXData = characteristic.GetValue();
                OnTransportDataReceived(TXData, TXData.Length);
            }
        }

        private void BluetoothGattCallback_OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
            VLog(() => $"OnReadRemoteRssi() rssi {rssi}, status {status.ToString()}");

            // Keeps the RSSI poll going: a completed read schedules the next CheckRemoteRssi 5 s
            // later, but only while Connected.
            if (GetStatus() == NurTransportStatus.Connected)
                mHandler.PostDelayed(CheckRemoteRssi, mCheckRemoteRssiInterval);
        }

        private void BluetoothGattCallback_OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            VLog(() => $"BluetoothGattCallback_OnMtuChanged() mtu {mtu}, status {status.ToString()}");
        }


        // Local methods
        private void DiscoverServicesJamCheck()
        {
            // Runs 3 s after DiscoverServices unless it is cancelled. If the link is still not
            // Connected by then, discovery is taken as stuck and the transport is closed.
            if (GetStatus() == NurTransportStatus.Connected)
                return;

            ELog(() => "DiscoverServices jammed, restarting..");
            Disconnect();
        }

        /// <summary>
        /// Enables local notifications for TX and writes the enable value to its client
        /// configuration descriptor; returns true only if that write was started. A missing
        /// descriptor throws inside the try and yields false.
        /// </summary>
        private bool EnableTXNotification(BluetoothGatt gatt)
        {
            try
            {
                gatt.SetCharacteristicNotification(mTxChar, true);

                //Get the Descriptor for the given characteristic
                BluetoothGattDescriptor descriptor = mTxChar.GetDescriptor(CCCD);
                descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
                return gatt.WriteDescriptor(descriptor);
            }
            catch (Exception ex)
            {
                ELog(() => "EnableTXNotification() exception " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Starts one RSSI read, and OnReadRemoteRssi continues the chain. If the read cannot be
        /// started it is retried after the interval; polling stops once the connection is gone.
        /// </summary>
        private void CheckRemoteRssi()
        {
            BluetoothGatt gatt;
            lock (mBluetoothGattLock)
                gatt = mBluetoothGatt;

            if (gatt == null)
                return;

            if (!gatt.ReadRemoteRssi())
            {
                ELog(() => "ReadRemoteRssi() failed");
                mHandler.PostDelayed(CheckRemoteRssi, mCheckRemoteRssiInterval);
            }
        }
    }
}
