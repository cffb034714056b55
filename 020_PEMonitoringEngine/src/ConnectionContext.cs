/*
 * Empty abstract base from which DroidBluetoothConnectionContext and iOSBluetoothConnectionContext
 * derive.
 */
namespace PE.MonitoringEngine
{
  public abstract class ConnectionContext
  {
  }
}
