namespace PE.MonitoringEngine.Protocol.BMP
{
    /// <summary>
    /// ZoneTypeNotDefined marks a zone whose type was not set.
    /// </summary>
    public enum BMPZoneType { Printable, SelfLaminated, Cutout, ZoneTypeNotDefined }
}
