namespace PE.MonitoringEngine.Protocol.BMP
{
    /// <summary>
    /// ZoneTypeNotDefined marks a zone whose type was not set. Code128 (a zone for a Code 128
    /// barcode) and FbInitCue (a cue mark) are zones the printer reads rather than prints on.
    /// </summary>
    public enum BMPZoneType { Printable, SelfLaminated, Cutout, ZoneTypeNotDefined, Code128, FbInitCue }
}
