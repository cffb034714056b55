/*
 * Choices for when monitoring stops, numbered from 0, so Always is the default value.
 */
namespace PE.Ble
{
    public enum StopMonitoringStrategy : int
    {
        Always = 0,
        DontStopIfBeingMonitored = 1,
        DontStopIfNotBeingMonitored = 2,
    }
}
