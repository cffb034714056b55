using System.Threading.Tasks;

namespace PE.Ble
{
    /// <summary>
    /// Couples a request result with a completion source; only an accepted request gets one to
    /// await.
    /// </summary>
    public class ApolloOperation
    {
        public ApolloOperation(ApolloOperationRequestResult requestResult)
        {
            RequestResult = requestResult;
            if (requestResult == ApolloOperationRequestResult.Accepted)
            {
                // Completed under the connection's lock: its awaiters go on elsewhere, after the slot is free.
                Completed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }
        public ApolloOperationRequestResult RequestResult { get; }
        /// <summary>
        /// Null unless the request was accepted, so check WasAccepted before awaiting.
        /// </summary>
        public TaskCompletionSource<bool> Completed { get; }
        public bool WasAccepted => RequestResult == ApolloOperationRequestResult.Accepted;
    }
}
