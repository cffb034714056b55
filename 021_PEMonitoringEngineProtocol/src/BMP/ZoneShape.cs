/*
 * Two zone shapes; Rectangle is 0 and so is the default value.
 */
namespace PE.MonitoringEngine.Protocol.BMP
{
    public enum ZoneShape { Rectangle, Elliptical }
}
