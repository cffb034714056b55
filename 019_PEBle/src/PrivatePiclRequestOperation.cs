using System.Collections.Generic;

namespace PE.Ble
{
    /// <summary>
    /// Wraps a PICL Packet in the IApolloOperation Interface
    /// </summary>
    public class PrivatePiclRequestOperation : ApolloOperation
    {
        /// <summary>
        /// Each entry is a raw request packet to send to the printer.
        /// </summary>
        public List<byte[]> PropertyGetRequests { get; set; }

        public PrivatePiclRequestOperation(ApolloOperationRequestResult requestResult, List<byte[]> propertyGetRequests)
            : base(requestResult)
        {
            PropertyGetRequests = propertyGetRequests;
        }
    }
}
