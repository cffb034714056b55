// Stand-in for NurApi's core: a device found (Visible) or gone, named by its connection URI.
namespace NurApiDotNet
{
    public class NurDeviceDiscoveryEventArgs : EventArgs
    {
        public Uri Uri { get; set; }
        public bool Visible { get; set; }
    }
}
