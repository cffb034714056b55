/*
 * Identifies a Bluetooth connection context by serial number and initial printer name together,
 * and both must match for two contexts to be equal.
 */
namespace PE.MonitoringEngine
{
  public class iOSBluetoothConnectionContext : ConnectionContext
  {
    public string SerialNumber { get; private set; }
    public string InitialPrinterName { get; private set; }

    public iOSBluetoothConnectionContext(string serialNumber, string initialPrintername)
    {
      this.SerialNumber = serialNumber;
      this.InitialPrinterName = initialPrintername;
    }

    public override bool Equals(object obj)
    {
      if (!(obj is iOSBluetoothConnectionContext)) {
        return false;
      }
      iOSBluetoothConnectionContext otherContext = (iOSBluetoothConnectionContext)obj;
      if (this.SerialNumber == otherContext.SerialNumber && this.InitialPrinterName == otherContext.InitialPrinterName) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// The hash combines the same two fields that Equals compares, so equal contexts hash alike:
    /// (17 * 23 + hash of SerialNumber) * 23 + hash of InitialPrinterName.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = 17;
      hash = hash * 23 + this.SerialNumber.GetHashCode();
      hash = hash * 23 + this.InitialPrinterName.GetHashCode();
      return hash;
    }
  }
}
