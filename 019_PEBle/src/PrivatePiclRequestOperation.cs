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

        /// <summary>
        /// The refused results are made by reflection with the request result alone; they carry no requests.
        /// </summary>
        public PrivatePiclRequestOperation(ApolloOperationRequestResult requestResult)
            : this(requestResult, null)
        {
        }

        public PrivatePiclRequestOperation(ApolloOperationRequestResult requestResult, List<byte[]> propertyGetRequests)
            : base(requestResult)
        {
            PropertyGetRequests = propertyGetRequests;
        }
    }
}
