namespace PE.Ble
{
    public class SetPrinterShutdownTimeoutOperation : ApolloOperation
    {
        public int Timeout { get; }

        /// <summary>
        /// The refused results are made by reflection with the request result alone.
        /// </summary>
        public SetPrinterShutdownTimeoutOperation(ApolloOperationRequestResult requestResult)
            : this(requestResult, -1)
        {
        }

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
