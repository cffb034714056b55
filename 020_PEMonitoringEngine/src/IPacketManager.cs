using PE.MonitoringEngine.Protocol.PICL;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PE.MonitoringEngine
{
    /// <summary>
    /// Provides protocol specific implementation details for the sockets monitoring engine
    /// </summary>
    internal interface IPacketManager
    {
        string DriverName { get; set; }

        string PrinterSerialNumber { get; set; }

        string FirmwareVersionNumber { get; set; } // Firmware or FPGA

        int? DotsPerInch { get; set; }

        int? PostPrintAccessoryType { get; set; }

        string BluetoothVersionNumber { get; set; }

        string WiFiVersionNumber { get; set; }
        string YBFileVersionNumber { get; set; }

        /// <summary>
        /// Tells callers whether a connection has to be open before any packet is written.
        /// </summary>
        bool RequiresConnectBeforeWrite { get; }

        List<string> AnalyticsArchivedFiles { get; set; }

        /// <summary>
        /// Gets a boot packet for the current protocol 
        /// </summary>
        /// <returns></returns>
        byte[] GetBootPacket();

        byte[] GetAnalyticsDirectoryBrowsePacket();
        
        /// <summary>
        /// Gets a packet which requests a file lock from a printer for the current protocol 
        /// </summary>
        /// <returns>The formatted lock packet as a byte stream</returns>
        byte[] GetLockPacket();

        /// <summary>
        /// Gets a store command packet for the current protocol 
        /// </summary>
        /// <returns>The formatted store packet as a byte stream</returns>
        byte[] GetStoreCommand();

        /// <summary>
        /// Gets a packet which subscribes to events from the printer, based on a response to a boot request.
        /// </summary>
        /// <param name="bootResponsePacket">Response packet from the boot request.</param>
        /// <returns>The formatted subscribe packet as a byte stream.</returns>
        byte[] GetSubscribeRequests(byte[] bootResponsePacket);

        IEnumerable<PropertyGetRequest> GetPartDefinitionPropertyRequests();

        IEnumerable<PropertyGetRequest> GetAllJobsGroupRequests();

        /// <summary>
        /// Splits received bytes into whole packets; size reports the expected length of a pending
        /// packet, or null when none is pending.
        /// </summary>
        List<byte[]> DispatchPacket(byte[] bytes, out int? size);

        void SendHeartbeat();

        /// <summary>
        /// Builds one request packet for the given gets and returns the ad hoc property it was
        /// built from, so the reply can be matched to it.
        /// </summary>
        void GeneratePrivatePropertyRequest(IEnumerable<PropertyGetRequest> includedGetRequests, out byte[] requestBytes, out PICLProperty adHocProperty);

        byte[] BuildSubscribeRequests(PICLProperties subscriptionProperties);

        /// <summary>
        /// Gets the next complete response packet (up to terminating byte) from the task
        /// queue <see cref="outputTaskQueue"/> for the given Packet Manager. As an edge
        /// case, this will return when cancellation is requested by the given
        /// TaskCompletion source, and will not return a packet (will return null packet).
        /// </summary>
        /// <param name="taskCompletionSourceForDisconnect">Flag outlining whether to not
        /// return response if retrieved after countdown has expired since request packet
        /// was enqueued.</param>
        /// <returns> Next complete response packet, or null packet if an error occurs.
        /// </returns>
        byte[] GetNextOutputPacket(TaskCompletionSource<bool> taskCompletionSourceForDisconnect);

        /// <summary>
        /// stripHeader tells whether the incoming packet still starts with the packet header that
        /// has to be skipped before parsing.
        /// </summary>
        byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] incomingPacket, bool stripHeader);

        void EnqueuePiclPacket(byte[] packet);

        /// <summary>
        /// filePath is passed by ref so the method can change the path the caller uses afterwards.
        /// </summary>
        byte[] GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName);
        
        byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName);

        byte[] GetDirectoryBrowseCommand(string location);
    }
}
