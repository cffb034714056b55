// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanSettings.
namespace Android.Bluetooth.LE
{
    public sealed class ScanSettings : Java.Lang.Object
    {
        ScanSettings()
        {
        }

        public ScanMode ScanMode { get; private set; }
        public ScanCallbackType CallbackType { get; private set; } = ScanCallbackType.AllMatches;
        public long ReportDelayMillis { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly ScanSettings _settings = new ScanSettings();

            public Builder SetScanMode(ScanMode scanMode) { _settings.ScanMode = scanMode; return this; }
            public Builder SetCallbackType(ScanCallbackType callbackType) { _settings.CallbackType = callbackType; return this; }
            /// <summary>
            /// The match mode and the number of matches are dropped here, unlike Android, which
            /// keeps them in the settings.
            /// </summary>
            public Builder SetMatchMode(BluetoothScanMatchMode matchMode) => this;
            public Builder SetNumOfMatches(int numOfMatches) => this;
            public Builder SetReportDelay(long reportDelayMillis) { _settings.ReportDelayMillis = reportDelayMillis; return this; }
            public ScanSettings Build() => _settings;
        }
    }
}
