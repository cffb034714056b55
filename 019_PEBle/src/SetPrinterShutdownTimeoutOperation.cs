namespace PE.Ble
{
    public class SetPrinterShutdownTimeoutOperation : ApolloOperation
    {
        public int Timeout { get; }

        /// <summary>
        /// -1 is the default when no timeout is given.
        /// </summary>
        public SetPrinterShutdownTimeoutOperation(
            ApolloOperationRequestResult requestResult,
            int timeout = -1)
            : base(requestResult)
        {
            Timeout = timeout;
        }
    }
}
