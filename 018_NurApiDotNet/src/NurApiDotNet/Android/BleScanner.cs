/*
 * Runs a repeating Bluetooth LE scan that only returns devices advertising RfidServiceUuid, and
 * hands each named result to subscribers of DeviceDiscoveryEvent. Init must run first to store the
 * Context and create the Handler. Adding a subscriber calls StartDeviceScan, which checks the
 * adapter and then calls OnScanStarted. OnScanStarted starts the platform scan and posts
 * OnScanFinished after mScanPeriod. OnScanFinished stops the scan and, while any subscriber
 * remains, posts OnScanStarted again 500 ms later, so scanning runs in 20-second windows until the
 * last subscriber leaves. mScanning and the event are shared static state guarded by
 * mScanningLock.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace NurApiDotNet.Android
{

	public static class BleScanner
	{
		public static UUID RfidServiceUuid = UUID.FromString("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
		public static string TAG = "BleScanner";

		/// <summary>
		/// Set only inside mScanningLock; callbacks that arrive while it is false are dropped.
		/// </summary>
		static bool mScanning = false;

		static BluetoothAdapter? mBluetoothAdapter = null;
		static BluetoothLeScanner? mScanner = null;
		static HandlerThread? mHandlerThread = null;
		static Handler? mHandler = null;

		const int mScanPeriod = 20000;
		static Context? mOwner = null;

		static object mScanningLock = new object();

		/// <summary>
		/// Backing delegate; its invocation list is the listener count that decides whether a scan
		/// starts or restarts.
		/// </summary>
		static event EventHandler<ScanResult>? mDeviceDiscoveryEvent;

		// Public member functions

		public static event EventHandler<ScanResult>? DeviceDiscoveryEvent
		{
			add
			{
				lock (mScanningLock)
				{
					mDeviceDiscoveryEvent += value;
					// The handler is added before StartDeviceScan runs, so it stays subscribed if
					// StartDeviceScan throws. The nested lock in StartDeviceScan is re-entered on
					// the same thread.
					StartDeviceScan();
				}
			}

			// Removing the last handler does not stop a running scan; it ends at the next
			// OnScanFinished, which then does not restart.
			remove
			{
				lock (mScanningLock)
				{
					mDeviceDiscoveryEvent -= value;
				}
			}
		}


		static int GetListenerCount()
		{
			if (mDeviceDiscoveryEvent == null)
				return 0;

			return mDeviceDiscoveryEvent.GetInvocationList().Length;
		}

		public static bool IsInitialized()
        {
			return mHandler != null;
        }

		/// <summary>
		/// A null context is only logged and still stored. A repeated call replaces the context but
		/// keeps the existing Handler.
		/// </summary>
		public static void Init(Context? context)
		{
			if (context == null)
				Log.Error(TAG, "Init() Context is NULL");

			if (mHandler == null)
			{
				mHandlerThread = new HandlerThread("BleScanner");
				mHandlerThread.Start();
				// Posts made through this Handler run on the main looper, including the scan start
				// and stop timers.
				mHandler = new Handler(Looper.MainLooper!);
			}

			mOwner = context;
		}


		static void OnScanStarted()
		{
			lock (mScanningLock)
			{
				if (mScanning || GetListenerCount() == 0)
					return;

				// Returns before the timer is posted, so no restart cycle is armed until a later
				// subscription calls StartDeviceScan again.
				if (!(mBluetoothAdapter?.IsEnabled == true))
				{
					Log.Warn(TAG, "BT not ON");
					return;
				}

				mScanning = true;
				mHandler!.PostDelayed(OnScanFinished, mScanPeriod);

				// A report delay of 0 delivers each match at once through OnScanResult rather than
				// in batches.
				ScanSettings settings = new ScanSettings
					.Builder()
					.SetCallbackType(ScanCallbackType.AllMatches)
					.SetMatchMode(BluetoothScanMatchMode.Aggressive)
					.SetNumOfMatches(1)
					.SetScanMode(global::Android.Bluetooth.LE.ScanMode.LowLatency)
					.SetReportDelay(0)
					.Build();

				ScanFilter[] filters = GetScanFilters();

				mScanner!.StartScan(filters, settings, mScanCallbackProxy);

				Log.Info(TAG, "OnScanStarted() done");
			}
		}

		static ScanFilter[] GetScanFilters()
		{
			return new ScanFilter[] { new ScanFilter.Builder()
			.SetServiceUuid(new ParcelUuid(RfidServiceUuid))
			.Build() };
		}

		/// <summary>
		/// Requires a prior Init with a non-null context. Returns an empty list when no Bluetooth
		/// manager or adapter exists.
		/// </summary>
		public static List<BluetoothDevice> GetPairedDevices()
		{
			BluetoothManager? man = (BluetoothManager?)mOwner!.GetSystemService(Context.BluetoothService);
			if (man == null)
				return new List<BluetoothDevice>();
			BluetoothAdapter? bluetooth_adapter = man.Adapter;

			if (bluetooth_adapter == null)
				return new List<BluetoothDevice>();

			return bluetooth_adapter.BondedDevices!.ToList();
		}

		public static bool IsBleDevice(BluetoothDevice device)
		{
			bool ret;

			// Only Classic and Dual devices are rejected; Unknown type passes as BLE.
			ret = (device.Type == BluetoothDeviceType.Le ||
				device.Type == BluetoothDeviceType.Unknown);

			return ret;
		}

		/// <summary>
		/// Runs outside the lock. Results whose scan record has no device name are skipped, and the
		/// event is raised with a null sender.
		/// </summary>
		static void OnDeviceFound(ScanResult result)
		{
			BluetoothDevice device = result!.Device;
			string name = result!.ScanRecord!.DeviceName;

			if (GetListenerCount() == 0)
				return;

			if (name == null || IsBleDevice(device) == false)
				return;

#pragma warning disable CA1416
            mDeviceDiscoveryEvent?.Invoke(null, result);
#pragma warning restore CA1416
        }

        static void OnScanFinished()
		{
			lock (mScanningLock)
			{
				Log.Info(TAG, "OnScanFinished() mScanning " + mScanning + "; mListeners " + GetListenerCount());

				if (mScanning)
				{
					// Cleared before StopScan, so callbacks still in flight find mScanning false
					// and are ignored.
					mScanning = false;
					try
					{
                        mScanner!.StopScan(mScanCallbackProxy);
                    }
					catch (Exception ex)
                    {
						Log.Error(TAG, "OnScanFinished:" + ex.Message);
                    }
				}

				if (GetListenerCount() > 0)
				{
					Log.Info(TAG, "OnScanFinished() restart scan");

					// OnScanStarted re-checks the listener count, so an unsubscribe during this
					// 500 ms gap prevents the restart.
					mHandler!.PostDelayed(OnScanStarted, 500);
				}

			}
		}

		static void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
		{
			lock (mScanningLock)
			{
				// The lock only guards this check; OnDeviceFound runs outside it, so subscribers
				// never run while holding mScanningLock.
				if (!mScanning)
					return;

			}

			OnDeviceFound(result!);
		}

		static void OnBatchScanResults(IList<ScanResult> results)
		{
			lock (mScanningLock)
			{
				if (!mScanning)
					return;
			}

			foreach (ScanResult r in results)
			{
				OnDeviceFound(r);

				// Re-read after each result so a window ending mid-batch stops delivery of the
				// rest.
				if (!mScanning)
					return;
			}
		}

		static void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
		{
			// Does not reset mScanning, so the pending OnScanFinished still ends the window and
			// may restart it.
			Log.Debug(TAG, "onScanFailed " + errorCode);
		}

		/// <summary>
		/// Throws if the device lacks the BLE feature, the Bluetooth service or adapter is missing,
		/// or the adapter is off. The adapter and scanner are cached after the first success. A
		/// null scanner returns without error.
		/// </summary>
		static void StartDeviceScan()
		{
			if (mOwner.PackageManager != null)
			{
				if (!mOwner.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe))
				{
					throw new Exception("Bluetooth LE not supported. Device is missing feature " + PackageManager.FeatureBluetoothLe);
				}
			}

			// initialize bluetooth adapter
			BluetoothManager? bluetoothManager = (BluetoothManager?)mOwner.GetSystemService(Context.BluetoothService);
			if (bluetoothManager == null)
				throw new Exception("BT not supported. BT service not available");

			if (mBluetoothAdapter == null)
				mBluetoothAdapter = bluetoothManager.Adapter;

			if (mBluetoothAdapter == null)
				throw new Exception("BT not supported. BT adapter not available");

			if (!mBluetoothAdapter.IsEnabled)
				throw new Exception("BT adapter not enabled");

			lock (mScanningLock)
			{
				if (mScanning)
					return;


				if (mScanner == null)
					mScanner = BluetoothAdapter.DefaultAdapter.BluetoothLeScanner;

				if (mScanner == null)
					return;

				Log.Debug(TAG, "StartDeviceScan");


				OnScanStarted();
			}
		}

		class ScanCallbackProxy : ScanCallback
		{
			public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
			{
				BleScanner.OnScanResult(callbackType, result);
			}

			public override void OnBatchScanResults(IList<ScanResult> results)
			{
				BleScanner.OnBatchScanResults(results);
			}

			public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
			{
				Log.Info(TAG, "ScanCallbackProxy OnScanFailed:" + errorCode);
				BleScanner.OnScanFailed(errorCode);
			}
		}

		/// <summary>
		/// One shared instance, so StopScan receives the same callback object that StartScan
		/// registered.
		/// </summary>
		static ScanCallbackProxy mScanCallbackProxy = new ScanCallbackProxy();
	}
}
