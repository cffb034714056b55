/*
 * Four sensor type values, numbered 0 to 3 in the order declared.
 */
namespace PE.MonitoringEngine.Protocol.BMP
{
    public enum SensorType { Continuous, ContinuousNotched, DieCutNotched, DieCutGapped }
}
