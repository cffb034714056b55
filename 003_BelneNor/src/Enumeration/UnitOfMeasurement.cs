/*
 * Measurement units with fixed values: inches 0, millimeters 1.
 */
namespace BelneNor.Enumeration
{
    public enum UnitOfMeasurement
    {
        Inches = 0,
        Millimeters = 1
    }
}
