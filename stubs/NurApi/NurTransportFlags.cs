// Stand-in for NurApi's core: what a transport needs from NurApi.
namespace NurApiDotNet
{
    [Flags]
    public enum NurTransportFlags
    {
        None = 0,
        /// <summary>NurApi pings the reader to keep the link up.</summary>
        KeepAlive = 1,
    }
}
