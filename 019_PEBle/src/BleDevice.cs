/*
 * Abstract base that holds a device name, set once at construction and never changed.
 */
namespace PE.Ble
{
    public abstract class BleDevice
    {
        public BleDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
