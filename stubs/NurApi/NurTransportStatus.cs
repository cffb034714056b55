// Stand-in for NurApi's core: the state of a transport. The short and the TransportState names are one state each.
namespace NurApiDotNet
{
    public enum NurTransportStatus
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        TransportStateDisconnected = Disconnected,
        TransportStateConnecting = Connecting,
        TransportStateConnected = Connected,
    }
}
