/*
 * States of the printer monitoring engine, numbered 1 to 10, with separate stopped states for
 * another owner, lost ownership, and a plain stop.
 */
namespace PE.Ble
{
    public enum MonitoringEngineState : int
    {
        Initial = 1,
        PreparedToConnect = 2,
        PreparedToConnectAgain = 3,
        Looking = 4,
        Connecting = 5,
        Connected = 6,
        Disconnecting = 7,
        MonitoringStoppedOwnedBySomeoneElse = 8,
        MonitoringStoppedLostOwnership = 9,
        MonitoringStopped = 10,
    }
}
