namespace PE.MonitoringEngine
{
    /// <summary>
    /// Indicates the session state for service connection with a printer
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// Values run in session order from ReadyToConnect up to Disconnected; keep the numbers
        /// fixed if they are stored or compared.
        /// </summary>
        ReadyToConnect = 0,
        Connecting = 1,
        Connected = 2,
        FullyConnected = 3,
        PrinterNotResponding = 4,
        Disconnecting = 5,
        Disconnected = 6
    }
}
