/*
 * Integer rectangle as four public fields, all zero by default.
 */
namespace PE.Renderers;

public struct Int32Rect
{
    public int X;

    public int Y;

    public int Width;

    public int Height;
}
