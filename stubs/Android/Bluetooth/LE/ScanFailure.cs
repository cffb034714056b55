// Stand-in for Mono.Android's Android.Bluetooth.LE.ScanFailure.
namespace Android.Bluetooth.LE
{
    public enum ScanFailure
    {
        AlreadyStarted = 1, ApplicationRegistrationFailed = 2, InternalError = 3, FeatureUnsupported = 4, OutOfHardwareResources = 5, ScanningTooFrequently = 6,
    }
}
