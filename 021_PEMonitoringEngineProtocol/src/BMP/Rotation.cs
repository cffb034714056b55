/*
 * Two orientations; Portrait is 0, so default(Rotation) is Portrait.
 */
namespace PE.MonitoringEngine.Protocol.BMP
{
    public enum Rotation { Portrait, Landscape }
}
