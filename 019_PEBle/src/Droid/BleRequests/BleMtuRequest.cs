namespace PE.Ble.Droid.BleRequests
{
    /// <summary>
    /// The value stays 0 until the MTU callback fills it, so read it only after the request
    /// completes.
    /// </summary>
    public class BleMtuRequest : AndroidBleRequest
    {
        /// <summary>
        /// The MTU size reported for the connection.
        /// </summary>
        public uint MTU { get; set; }
    }
}
