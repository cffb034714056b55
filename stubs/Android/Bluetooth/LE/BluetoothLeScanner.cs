// Stand-in for Mono.Android's Android.Bluetooth.LE.BluetoothLeScanner: while a scan runs, every second it reports
// the advertisements of the LE devices in range that pass the filters, on the Bluetooth thread.
namespace Android.Bluetooth.LE
{
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        const int ReportIntervalMillis = 1000;

        readonly Dictionary<ScanCallback, Android.OS.Handler> _scans = new Dictionary<ScanCallback, Android.OS.Handler>();

        internal BluetoothLeScanner()
        {
        }

        public void StartScan(ScanCallback callback) => StartScan(null, null, callback);

        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            Android.OS.Handler handler;
            lock (_scans)
            {
                if (_scans.ContainsKey(callback))
                {
                    new Android.OS.Handler(Android.StandIn.BluetoothHost.CallbackLooper).Post(() => callback.OnScanFailed(ScanFailure.AlreadyStarted));
                    return;
                }
                handler = new Android.OS.Handler(Android.StandIn.BluetoothHost.CallbackLooper);
                _scans[callback] = handler;
            }

            void Report()
            {
                lock (_scans)
                    if (!_scans.TryGetValue(callback, out var h) || h != handler)
                        return;
                var results = Android.StandIn.BluetoothHost.Devices
                    .Where(d => d.InRange && d.Type != BluetoothDeviceType.Classic && d.Advertisement != null && Android.StandIn.BluetoothHost.Enabled)
                    .Where(d => filters == null || filters.Count == 0 || filters.Any(f => f.Matches(d, d.Advertisement)))
                    .Select(d => new ScanResult(d, d.Advertisement, d.Rssi))
                    .ToList();
                if (settings?.ReportDelayMillis > 0)
                {
                    if (results.Count > 0)
                        callback.OnBatchScanResults(results);
                }
                else
                {
                    // Every result is reported as AllMatches whatever CallbackType the settings
                    // hold, unlike Android, where FirstMatch and MatchLost settings give those
                    // callback types.
                    foreach (var result in results)
                        callback.OnScanResult(ScanCallbackType.AllMatches, result);
                }
                handler.PostDelayed(Report, Math.Max(ReportIntervalMillis, settings?.ReportDelayMillis ?? 0));
            }

            handler.PostDelayed(Report, 100);
        }

        public void StopScan(ScanCallback callback)
        {
            lock (_scans)
            {
                if (_scans.Remove(callback, out var handler))
                    handler.RemoveCallbacksAndMessages(null);
            }
        }
    }
}
