/*
 * Identifies a Bluetooth connection context by its MAC address alone. Two contexts built with the
 * same address compare equal and give the same hash, so they act as one key in hash-based
 * collections.
 */
namespace PE.MonitoringEngine
{
  public class DroidBluetoothConnectionContext : ConnectionContext
  {
    public string MacAddress { get; private set; }

    public DroidBluetoothConnectionContext(string macAddress)
    {
      this.MacAddress = macAddress;
    }

    public override bool Equals(object obj)
    {
      if (!(obj is DroidBluetoothConnectionContext)) {
        return false;
      }
      DroidBluetoothConnectionContext otherContext = (DroidBluetoothConnectionContext)obj;
      if (this.MacAddress == otherContext.MacAddress) {
        return true;
      }
      else {
        return false;
      }
    }

    public override int GetHashCode()
    {
      int hash = 17;
      hash = hash * 23 + this.MacAddress.GetHashCode();
      return hash;
    }
  }
}
