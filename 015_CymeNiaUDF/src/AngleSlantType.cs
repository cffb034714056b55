/*
 * Lists the slant choices: a default, four quadrants, horizontal and vertical.
 */
namespace CymeNia.UDF
{
    public enum AngleSlantType
    {
        Default,
        FirstQuadrant,
        SecondQuadrant,
        ThirdQuadrant,
        FourthQuadrant,
        Horizontal,
        Vertical
    }
}
