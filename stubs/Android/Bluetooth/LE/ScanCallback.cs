// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanCallback.
namespace Android.Bluetooth.LE
{
    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }
}
