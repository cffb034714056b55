using System.Drawing;

namespace PE.Common.Framework;

/// <summary>
/// Clips a line to a rectangle (Cohen-Sutherland), as cutters and plotters need their moves kept on
/// the page.
/// </summary>
public static class ClipLine
{
    private const int Inside = 0;
    private const int Left = 1;
    private const int Right = 2;
    private const int Top = 4;
    private const int Bottom = 8;

    /// <summary>
    /// Moves the ends of the line from <paramref name="start"/> to <paramref name="end"/> onto the
    /// rectangle from <paramref name="topLeft"/> to <paramref name="bottomRight"/> (edges included).
    /// Returns false, leaving the points as they were, when no part of the line lies in it.
    /// </summary>
    public static bool Clip(ref Point start, ref Point end, Point topLeft, Point bottomRight)
    {
        double x0 = start.X, y0 = start.Y, x1 = end.X, y1 = end.Y;
        int code0 = Outcode(x0, y0, topLeft, bottomRight);
        int code1 = Outcode(x1, y1, topLeft, bottomRight);

        while (true)
        {
            if ((code0 | code1) == Inside)
            {
                start = new Point((int)Math.Round(x0), (int)Math.Round(y0));
                end = new Point((int)Math.Round(x1), (int)Math.Round(y1));
                return true;
            }

            if ((code0 & code1) != 0)
                return false;

            int codeOut = code0 != Inside ? code0 : code1;
            double x, y;
            if ((codeOut & Bottom) != 0)
            {
                x = x0 + (x1 - x0) * (bottomRight.Y - y0) / (y1 - y0);
                y = bottomRight.Y;
            }
            else if ((codeOut & Top) != 0)
            {
                x = x0 + (x1 - x0) * (topLeft.Y - y0) / (y1 - y0);
                y = topLeft.Y;
            }
            else if ((codeOut & Right) != 0)
            {
                y = y0 + (y1 - y0) * (bottomRight.X - x0) / (x1 - x0);
                x = bottomRight.X;
            }
            else
            {
                y = y0 + (y1 - y0) * (topLeft.X - x0) / (x1 - x0);
                x = topLeft.X;
            }

            if (codeOut == code0)
            {
                x0 = x;
                y0 = y;
                code0 = Outcode(x0, y0, topLeft, bottomRight);
            }
            else
            {
                x1 = x;
                y1 = y;
                code1 = Outcode(x1, y1, topLeft, bottomRight);
            }
        }
    }

    private static int Outcode(double x, double y, Point topLeft, Point bottomRight)
    {
        int code = Inside;
        if (x < topLeft.X)
            code |= Left;
        else if (x > bottomRight.X)
            code |= Right;
        if (y < topLeft.Y)
            code |= Top;
        else if (y > bottomRight.Y)
            code |= Bottom;
        return code;
    }
}
