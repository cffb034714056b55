using System.Drawing;

namespace CymeNia.UDF;
/// <summary>
/// A utility class to calcuate/manipulate polylines
/// </summary>
public static class PolyLineHelper
{

    /// <summary>
    /// arc를 계산할때 문제가 있어 만듦.
    /// </summary>
    /// <param name="centerPoint"></param>
    /// <param name="radius"></param>
    /// <param name="startDegree"></param>
    /// <param name="endDegree"></param>
    /// <param name="ratio"></param>
    /// <param name="degreeIncrement"></param>
    /// <returns></returns>
    public static IList<PointF> MakeArc(
        PointF centerPoint, 
        double radius, 
        double startDegree,
        double endDegree, 
        double ratio, 
        double degreeIncrement)
    {
        // Builds the arc from startDegree to endDegree in degreeIncrement steps. Degrees are
        // measured from straight up (0 = above the center) and increase clockwise in y-down page
        // coordinates, because X uses sin and Y subtracts cos.
        List<PointF> polyLine = [];

        // A fractional count is truncated below, so the stepped points can stop short of
        // endDegree.
        var degreeCount =
          GetDegreeCount(startDegree, endDegree, degreeIncrement);

        // The loop is inclusive, so a count of n produces n + 1 points. For example, 0 to 90 with
        // step 1 gives 91 points.
        AddPointsToArcPolyline(startDegree, degreeIncrement, (int)degreeCount, centerPoint, ratio, radius, polyLine);

        //먼저 추가해준 값까지 포함하면 마지막 endDegree와 한번 더 추가할 필요가 있음.
        if (degreeCount % degreeIncrement != 0)
        {
            // Appends endDegree itself as an extra closing point, but only when the condition
            // above holds.
            AddPointToArcPolyline(
                centerPoint,
                endDegree,
                ratio,
                radius,
                polyLine);
        }

        return polyLine;
    }

    /// <summary>
    /// Same as MakeArc, but it never appends endDegree. When the span is not a whole number of
    /// increments, the last point is the last whole step.
    /// </summary>
    public static IList<PointF> MakeArcFromCompleteDegreeIncrements(
        PointF centerPoint,
        double radius,
        double startDegree,
        double endDegree,
        double ratio,
        double degreeIncrement)
    {
        List<PointF> polyLine = [];

        double degreeCount = GetDegreeCount(startDegree, endDegree, degreeIncrement);

        AddPointsToArcPolyline(startDegree, degreeIncrement, (int)degreeCount, centerPoint, ratio, radius, polyLine);

        return polyLine;
    }

    /// <summary>
    /// degree inc에 따라 추가하면 될 arc point의 숫자를 반환.
    /// </summary>
    /// <param name="startDegree"></param>
    /// <param name="endDegree"></param>
    /// <param name="degreeIncrement"></param>
    /// <returns></returns>
    private static double GetDegreeCount(
        double startDegree,
        double endDegree,
        double degreeIncrement)
    {
        // When startDegree is larger than endDegree, the arc wraps through 0. For example, 270 to
        // 90 spans 360 - 180 = 180 degrees, not -180.
        double degreeBetween;
        if (startDegree > endDegree)
        {
            degreeBetween = 360.0 - (startDegree - endDegree);
        }
        else
        {
            degreeBetween = endDegree - startDegree;
        }

        // This is a count of increments, not of points, and it may be fractional. An increment of
        // zero divides by zero.
        return degreeBetween / degreeIncrement;
    }

    private static void AddPointToArcPolyline(
        PointF centerPoint,
        double degree,
        double ratio,
        double radius,
        ICollection<PointF> polyLine)
    {
        // PointF is a struct, so centerPoint is a local copy. Shifting it here never moves the
        // caller's center. Only the X offset is scaled by ratio, which turns the circle into an
        // ellipse Width/Height wide.
        centerPoint.X += (float)(Math.Sin(2.0 * Math.PI * degree / 360) * ratio * radius);
        centerPoint.Y -= (float)(Math.Cos(2.0 * Math.PI * degree / 360) * radius);

        polyLine.Add(centerPoint);
    }

    private static void AddPointsToArcPolyline(
        double startDegree,
        double degreeIncrement,
        int incrementationCount,
        PointF centerPoint,
        double ratio,
        double radius,
        ICollection<PointF> polyLine)
    {
        // Degrees only wrap after going past 360, so an arc ending at exactly 360 (quadrant 2)
        // keeps 360 as its last angle. That angle is the same point as 0.
        double degree = startDegree;
        // The loop uses <= so both the start angle and the last whole step are included.
        for (double index = 0; index <= incrementationCount; index++)
        {
            AddPointToArcPolyline(
                centerPoint,
                degree,
                ratio,
                radius,
                polyLine);

            degree += degreeIncrement;
            if (degree > 360.0)
            {
                degree %= 360.0;
            }
        }
    }

    /// <summary>
    /// Makes a polyline arrowhead
    /// </summary>
    /// <returns>An IList of PointF types that form the arrowhead of a view graphics</returns>
    ///<param name="pt1">A PointF that defines where the arrow will be pointed to</param>
    ///<param name="pt2">A PointF that defines one point of the segment the arrowhead is on</param> 
    /// <param name="width">the width of the arrow head. length of the base of the triangle.</param>
    /// <param name="height">The height of the arrow head. Length of the legs of the triangle.</param>
    public static IList<PointF> MakeArrowhead(
        PointF pt1,
        PointF pt2,
        int width,
        int height)
    {
        int arrowWidth;
        PointF pt3;

        // The arrowhead points are, in order: pt1, a point past pt1, a point off the midpoint, and
        // a point past pt2.
        List<PointF> arrowhead =
            [
                pt1
            ];

        arrowWidth = width;

        // PointOnLine extends beyond its second argument. This gives a point width units past pt1,
        // on the side away from pt2.
        pt3 = PointOnLine(pt2, pt1, arrowWidth);
        arrowhead.Add(pt3);
        PointF mid = Midpoint(pt1, pt2);
        // Takes the point height units past the midpoint (away from pt2) and turns it 90 degrees
        // about the midpoint. The result sits height units from the line, beside its midpoint.
        pt3 = PointPerpendicularToLine(pt2, mid, height);
        arrowhead.Add(pt3);

        // Takes a point width units past pt2, on the side away from pt1.
        pt3 = PointOnLine(pt1, pt2, arrowWidth);
        arrowhead.Add(pt3);
        return arrowhead;
    }


    /// <summary>
    /// circle polyline을 생성. 현재는 arc를 생성하는 방식이 있어 이것을 활용함. 원 전체 도는게 2번 도발생하지 않도록 주의.
    /// </summary>
    /// <returns></returns>
    public static PolyLine MakeCircle(RectangleF bounds)
    {
        var result = new PolyLine();

        double radius;
        // Uses the smaller half-side, so a non-square bounds still gives a true circle. Its center
        // is offset from the top-left by the radius, not centered in the rectangle.
        if (bounds.Height < bounds.Width)
            radius = bounds.Height / 2;
        else
            radius = bounds.Width / 2;

        double left = bounds.Left + radius;
        double top = bounds.Top + radius;

        var centerPoint = new PointF((float)left, (float)top);
        // Ends at 359 so the 1-degree steps give 360 distinct points without repeating the
        // 0-degree point. Closed = true joins 359 back to 0.
        result.Points = MakeArc(centerPoint, radius, 0.0, 359.0, 1, 1).ToList();

        result.Filled = false;
        result.Closed = true;
        result.Thickness = 0.01; // resolve anti aliasing problem
        // NaN points mean the bounds could not produce a circle. In that case a single-point
        // polyline at the bounds' location is returned instead.
        return result.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)) ? new PolyLine { Points = { bounds.Location } } : result;
    }

    public static PolyLine MakeEllipse(RectangleF bounds)
    {
        // The radius comes from the height, and the width/height ratio stretches X. A zero height
        // makes that ratio infinite or NaN, which falls into the NaN fallback below.
        var radius = bounds.Height / 2;
        double left = bounds.Left + (bounds.Width / 2);
        double top = bounds.Top + (bounds.Height / 2);

        PointF centerPoint = new((float)left, (float)top);
        PolyLine curve = new();
        curve.Points = MakeArc(centerPoint, radius, 0.0,
            359.0, bounds.Width / bounds.Height, 1).ToList();
        curve.Filled = false;

        return curve.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)) ? new PolyLine { Points = { bounds.Location } } : curve;

    }

    /// <summary>
    /// Degree ranges use MakeArc's convention (0 at top, clockwise). Quadrant 1 is upper-right, 2
    /// is upper-left, and 3 is lower-left. Any other value is treated as lower-right.
    /// </summary>
    public static PolyLine MakeArcByEllipseInQuadrant(RectangleF bounds, byte quadrant)
    {
        var result = new PolyLine();

        var radius = bounds.Height / 2d;
        var left = bounds.Left + (bounds.Width / 2d);
        var top = bounds.Top + (bounds.Height / 2d);

        PointF centerPoint = new((float)left, (float)top);

        double startDegree, endDegree;

        if (quadrant == 1)
        {
            startDegree = 0;
            endDegree = 90;
        }
        else if (quadrant == 2)
        {
            startDegree = 270;
            endDegree = 360;
        }
        else if (quadrant == 3)
        {
            startDegree = 180;
            endDegree = 270;
        }
        else
        {
            startDegree = 90;
            endDegree = 180;
        }

        result.Points = MakeArc(centerPoint, radius, startDegree, endDegree, bounds.Width / bounds.Height, 1).ToList();
        result.Filled = false;

        return result.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)) ? new PolyLine { Points = { bounds.Location } } : result;
    }

    /// <summary>
    /// Creates a polyline that moves in a certain direction based on where it comes from, resulting in a rounded rectangle
    /// </summary>
    /// <param name="bounds">A RectangleF in which the rounded rectangle will be contained in</param>
    /// <returns>a list of PointF forms the complete roundedrectangle</returns>
    public static PolyLine MakeRoundedRectangle(
        RectangleF bounds, double roundCornerRadius)
    {
        double smaller = Math.Min(bounds.Height, bounds.Width);
        // The corner radius is clamped to half the shorter side, so opposite corners can meet but
        // never overlap. For example, a 20x10 box with radius 8 uses 5.
        double actualRound = smaller / 2 < roundCornerRadius ? (smaller / 2) : roundCornerRadius;

        PolyLine roundedRect = new();

        // The corners are added clockwise starting at the top-left. Each arc spans 90 degrees, and
        // each is followed by its exact tangent point so straight edges start from precise
        // coordinates rather than float arc ends.
        roundedRect.Points.AddRange(MakeArc(new PointF((float)(bounds.Left + actualRound), (float)(bounds.Top + actualRound)), actualRound, 270, 360, 1, 1));
        roundedRect.Points.Add(new PointF((float)(bounds.Left + actualRound), (float)(bounds.Top))); //for starting arc properly

        roundedRect.Points.Add(new PointF((float)(bounds.Left + bounds.Width - actualRound), (float)bounds.Top));

        roundedRect.Points.AddRange(MakeArc(new PointF((float)(bounds.Left + bounds.Width - actualRound), (float)(bounds.Top + actualRound)), actualRound, 0, 90, 1, 1));
        roundedRect.Points.Add(new PointF((float)(bounds.Left + bounds.Width), (float)(bounds.Top + actualRound)));

        roundedRect.Points.Add(new PointF((float)(bounds.Left + bounds.Width), (float)(bounds.Top + bounds.Height - actualRound)));

        roundedRect.Points.AddRange(MakeArc(new PointF((float)(bounds.Left + bounds.Width - actualRound), (float)(bounds.Top + bounds.Height - actualRound)), actualRound, 90, 180, 1, 1));
        roundedRect.Points.Add(new PointF((float)(bounds.Left + bounds.Width - actualRound), (float)(bounds.Top + bounds.Height)));

        roundedRect.Points.Add(new PointF((float)(bounds.Left + actualRound), (float)(bounds.Top + bounds.Height)));

        roundedRect.Points.AddRange(MakeArc(new PointF((float)(bounds.Left + actualRound), (float)(bounds.Top + bounds.Height - actualRound)), actualRound, 180, 270, 1, 1));
        roundedRect.Points.Add(new PointF((float)(bounds.Left), (float)(bounds.Top + bounds.Height - actualRound)));

        roundedRect.Points.Add(new PointF((float)(bounds.Left), (float)(bounds.Top + actualRound)));

        roundedRect.Filled = false;

        return roundedRect;
    }

    /// <summary>
    /// Gets the PointF that lies on a line with two points and a distance from one of the points
    /// 두 점이 정의하는 선분의 pt1을 시작점으로 하고, dist으로 주어진 길이를 갖는 선분의 끝점(pt1으로부터 가장 먼)을 구한다.
    /// 만약 dist가 두 점 사이의 거리보다 크다면 pt2을 반환한다. 
    /// </summary>
    /// <param name="pt1"></param>
    /// <param name="pt2"></param>
    /// <param name="dist"></param>
    /// <returns></returns>
    public static PointF PointOnLine(PointF pt1, PointF pt2, int dist)
    {
        PointF pt3;

        // Percentage = (L + dist) / L * 100. The result therefore lies dist beyond pt2 on the
        // pt1→pt2 direction, not dist from pt1. For example, L = 10 and dist = 5 gives 150%, which
        // is 5 past pt2. The percentage is rounded to a whole
        // number. pt1 and pt2 must differ.
        int percentage = (int)Math.Round((SegmentLengthFloat(pt1, pt2) + (double)dist)
           / SegmentLengthFloat(pt1, pt2) * 100);

        pt3 = PercentagePointOnLine(pt1, pt2, percentage);
        return pt3;
    }

    /// <summary>
    /// Gets the PointF that lies on a line with two points and a distance from one of the points
    /// </summary>
    /// <param name="pt1"></param>
    /// <param name="pt2"></param>
    /// <param name="dist"></param>
    /// <returns></returns>
    public static PointF PointOnLine(PointF pt1, PointF pt2, double dist)
    {
        PointF pt3;

        // This has the same extrapolation past pt2 as the int overload, but uses the unrounded
        // length and percentage.
        double percentage = (SegmentLengthFloat(pt1, pt2) + dist)
            / SegmentLengthFloat(pt1, pt2) * 100;

        pt3 = PercentagePointOnLine(pt1, pt2, percentage);
        return pt3;
    }

    /// <summary>
    /// Wrapper that computes a point perpendicular to the line defined by the two given points, with a distance
    /// </summary>
    /// <param name="pt1">A PointF that represents the first point that forms a line</param>
    /// <param name="pt2">A PointF that represents the second point that forms a line</param>
    /// <param name="dist">the distance of a point perpendicular to the line defined by the two points</param>
    /// <returns>a PointF that are on right angle to the line given</returns>
    private static PointF PointPerpendicularToLine(PointF pt1, PointF pt2, int dist)
    {
        PointF pt3 = new();
        PointF pt4 = PointOnLine(pt1, pt2, dist);
        // Rotates pt4 by 90 degrees about pt2 using (dx, dy) → (-dy, dx). This keeps the distance
        // dist from pt2.
        pt3.X = pt2.X - (pt4.Y - pt2.Y);
        pt3.Y = pt2.Y + (pt4.X - pt2.X);
        return pt3;
    }

    /// <summary>
    /// Gets the mid point between two points
    /// </summary>
    /// <returns>A point that lies on in between the two indicated points.</returns>
    /// <param name="pt1">A PointF that represents the first point to be examined</param>
    /// <param name="pt2">A PointF that represents the second point to be examined</param>
    public static PointF Midpoint(PointF pt1, PointF pt2)
    {

        PointF mid = new() { X = ((pt2.X - pt1.X) * .5f) + pt1.X, Y = ((pt2.Y - pt1.Y) * .5f) + pt1.Y };

        return mid;
    }

    /// <summary>
    /// Wrapper that computes a point that is a percentage from pt1 on the line define by pt1 and pt2
    /// </summary>
    /// <param name="pt1">A PointF representing the first point defining the line</param>
    /// <param name="pt2">A PointF representing the second point defining the line</param>
    /// <param name="percentage">An int that represents the percentage score on where the point would be</param>
    /// <returns>a PointF that is calculated by percentage</returns>
    private static PointF PercentagePointOnLine(PointF pt1, PointF pt2, int percentage)
    {
        PointF pt3 = new();
        // The math is done in float. Only the percentage is an int, so 150 means one and a half
        // times the pt1→pt2 vector.
        pt3.X = ((pt2.X - pt1.X) * percentage / 100) + pt1.X;
        pt3.Y = ((pt2.Y - pt1.Y) * percentage / 100) + pt1.Y;
        return pt3;
    }

    /// <summary>
    /// Wrapper that computes a point that is a percentage from pt1 on the line define by pt1 and pt2 using a floating point value for greater accuracy
    /// </summary>
    /// <param name="pt1">A PointF representing the first point defining the line</param>
    /// <param name="pt2">A PointF representing the second point defining the line</param>
    /// <param name="percentage">A double that represents the percentage score on where the point would be</param>
    /// <returns>a PointF that is calculated by percentage</returns>
    public static PointF PercentagePointOnLine(PointF pt1, PointF pt2, double percentage)
    {
        PointF pt3 = new()
        {
            X = (float)(((pt2.X - pt1.X) * percentage / 100) + pt1.X),
            Y = (float)(((pt2.Y - pt1.Y) * percentage / 100) + pt1.Y)
        };
        return pt3;
    }

    public static int SegmentLength(PointF pt1, PointF pt2)
    {
        int length;
        double x1 = Math.Pow(pt1.X - pt2.X, 2);
        double y1 = Math.Pow(pt1.Y - pt2.Y, 2);
        // The length is truncated toward zero, so 3.9 becomes 3.
        length = (int)Math.Sqrt(x1 + y1);
        return length;
    }

    public static double SegmentLengthFloat(PointF pt1, PointF pt2)
    {
        double length;
        double x1 = Math.Pow(pt1.X - pt2.X, 2);
        double y1 = Math.Pow(pt1.Y - pt2.Y, 2);
        length = Math.Sqrt(x1 + y1);
        return length;
    }

    /// <summary>
    /// polyline을 rotateCenter를 기준으로 회전
    /// </summary>
    /// <param name="polyLine"></param>
    /// <param name="rotateCenter"></param>
    /// <param name="rotateAngle"></param>
    /// <returns></returns>
    public static IList<PointF> RotatePolyLine(IList<PointF> polyLine, PointF rotateCenter, int rotateAngle)
    {
        IList<PointF> rotatedPolyLine = new List<PointF>();

        const double pi = Math.PI;

        PointF temp, dst; //src
        // The angle is in degrees. With y pointing down, a positive angle turns clockwise on the
        // page. For example, 90 maps the offset (1,0) to (0,1).
        double row = 2 * pi * rotateAngle / 360;
        for (int i = 0; i < polyLine.Count; i++)
        {
            //예를 들어 1,2를 중심으로 그려 있는 선을 0,0을 중심으로 회전. 그리고나서 1,2를 더해줌.
            temp = new PointF(polyLine[i].X - rotateCenter.X,
                polyLine[i].Y - rotateCenter.Y);
            //rotation
            dst = new PointF();
            // Rotated offsets are rounded to whole units before the center is added back. Results
            // therefore keep only the center's fractional part, and repeated rotation does not
            // return the exact input.
            dst.X = (int)Math.Round(((float)temp.X * Math.Cos(row)) - ((float)temp.Y * Math.Sin(row)));
            dst.Y = (int)Math.Round(((float)temp.X * Math.Sin(row)) + ((float)temp.Y * Math.Cos(row)));
            //translation
            dst.X += rotateCenter.X;
            dst.Y += rotateCenter.Y;
            rotatedPolyLine.Add(dst);
        }

        return rotatedPolyLine;
    }

    /// <summary>
    /// 두 직선의 교점을 구한다.
    /// </summary>
    /// <param name="pt1">1번직선 start point</param>
    /// <param name="pt2">1번직선 end point</param>
    /// <param name="pt3">2번직선 start point</param>
    /// <param name="pt4">2번직선 end point</param>
    /// <param name="intersection">out: 교점. 만약 두 직선이 일치하면 아무값도 설정안됨.</param>
    /// <returns> out 0 : success, 1: two end points are same</returns>
    public static int LineLineIntersection(PointF pt1, PointF pt2, PointF pt3, PointF pt4, out PointF intersection)
    {

        // On every return of 1, intersection stays (0,0).
        intersection = new PointF(0, 0);
        double x = 0;
        double y = 0;
        double m1 = 0;
        double m2 = 0;
        double b1 = 0;
        double b2 = 0;

        bool m1IsINF = false;
        bool m2IsINF = false;

        // 두 끝점이 같은 점을 이룰때
        if (((pt1.X == pt2.X) && (pt1.Y == pt2.Y)) ||
            ((pt3.X == pt4.X) && (pt3.Y == pt4.Y)))
        {
            return 1;
        }

        // Exact float comparison is used, so nearly vertical lines are handled through a very
        // steep slope.
        if (pt2.X == pt1.X) m1IsINF = true;
        if (pt4.X == pt3.X) m2IsINF = true;
        //두 직선이 모두 수직인 경우
        if (m1IsINF && m2IsINF)
        {
            return 1;
        }

        if (!m1IsINF)
        {
            m1 = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
            b1 = pt1.Y - m1 * pt1.X;
        }

        if (!m2IsINF)
        {
            m2 = (pt4.Y - pt3.Y) / (pt4.X - pt3.X);
            b2 = pt3.Y - m2 * pt3.X;
        }

        // 직선이 일치하는지 확인하지 않으면 교점을 찾을 수 없다.
        if (!m1IsINF && !m2IsINF && m1 == m2)
        {
            return 1;
        }

        if ((!m1IsINF) && (!m2IsINF))
        {
            x = (b2 - b1) / (m1 - m2);
            y = m1 * x + b1;
        }
        else if (m1IsINF)
        {
            x = pt1.X;
            y = m2 * x + b2;
        }

        else
        {
            x = pt3.X;
            y = m1 * x + b1;
        }

        intersection = new PointF((float)x, (float)y);
        return 0;
    }

    /// <summary>
    /// tangential continuity를 가지도록 반지름 r로 pt1에서 pt2로 연결하는 arc를 구한다.
    /// </summary>
    /// <param name="pt1">1번직선 start point</param>
    /// <param name="pt2">1번직선 end point</param>
    /// <param name="pt3">2번직선 start point</param>
    /// <param name="center">out: arc가 이루는 원의 center point</param>
    /// <param name="radius">out: arc의 반지름</param>
    /// <param name="outPoints">out: arc를 표현하는 점들을 저장한 변수</param>
    /// <returns>0: success, 1: error</returns>
    public static int ArcFrom3Points(PointF pt1, PointF pt2, PointF pt3, out PointF center, out double radius, out IList<PointF> outPoints)
    {

        // pt1 ------ pt2 -------pt3 의 형태로 선분이 이어져 있다고 가정할 때
        // pt1과 pt2를 직경으로 하는 원
        // pt2와 pt3을 직경으로 하는 원
        // 이 두 원이 만나는 점(pt2가 아닌 점)을 arc의 중심으로 하여 arc를 그리면 tangential continuity를 가진다.

        outPoints = null;
        radius = 0;
        center = new PointF(0, 0);

        PointF[] arr = new PointF[3];
        arr[0] = pt1;
        arr[1] = pt2;
        arr[2] = pt3;

        // original = 선분 pt1 - pt2와 pt2 - pt3의 접점을 중심으로 하는 arc
        // 선분 pt1-pt2 의 중점과 선분 pt1-pt2 와 수직으로 교차하며 pt1-pt2의 중점을 지나는 선분의 시점을 구한다.
        IList<PointF> original = null;

        // center* : original을 구하는데 필요한 중간값
        //1번째 " 직경으로 하는 원
        PointF center11 = new PointF((pt2.X - pt1.X) * .5f + pt1.X, (pt2.Y - pt1.Y) * .5f + pt1.Y); // pt1, pt2의 중심
        // Adding the perpendicular of pt1→pt2 to its midpoint gives a second point on the
        // perpendicular bisector of pt1-pt2. The same is done for pt2-pt3 below.
        PointF center12 = new PointF(center11.X - (pt2.Y - pt1.Y), center11.Y + (pt2.X - pt1.X));

        //2번째 " 직경으로 하는 원
        PointF center21 = new PointF((pt3.X - pt2.X) * .5f + pt2.X, (pt3.Y - pt2.Y) * .5f + pt2.Y); // pt2, pt3의 중심						
        PointF center22 = new PointF(center21.X - (pt3.Y - pt2.Y), center21.Y + (pt3.X - pt2.X));

        PointF centeroid;

        // ret == 0 : 두 개의 직선이 만나는 점이 존재, 1 : 두 개의 직선이 만나지 않음
        int ret = LineLineIntersection(center11, center12, center21, center22, out centeroid);

        // if same slope, 교점이 없다. 
        if (ret == 0)
        {

            radius = Math.Sqrt(Math.Pow(centeroid.X - pt1.X, 2) + Math.Pow(centeroid.Y - pt1.Y, 2));

            center = centeroid;

            double[] d = new double[3];
            for (int i = 0; i < 3; i++)
            {
                // Atan2 measures from +X. Adding 90 converts to MakeArc's convention of 0 at top.
                // For example, a point directly above the center gives atan2 = -90, which becomes
                // 0. The steps below bring each angle into [0, 360).
                d[i] = 90 + Math.Atan2(arr[i].Y - centeroid.Y, arr[i].X - centeroid.X) * 180 / Math.PI;
            }

            if (d[0] < 0) d[0] += 360;
            if (d[1] < 0) d[1] += 360;
            if (d[2] < 0) d[2] += 360;

            if (d[0] >= 360) d[0] -= 360;
            if (d[1] >= 360) d[1] -= 360;
            if (d[2] >= 360) d[2] -= 360;

            // Decides whether going clockwise from pt1's angle to pt3's angle passes pt2. If it
            // does not, the arc is built from pt3 to pt1 instead.
            bool forward = true; // true: 0-2, false: 2-0
            if (d[0] < d[1])
            {
                if (d[1] < d[2]) forward = true;
                else
                {
                    if (d[2] > d[0] && d[1] > d[0])
                        forward = false;
                    else
                        forward = true;
                }
            }
            else
            {
                if (d[1] > d[2]) forward = false;
                else
                {
                    if (d[2] < d[0] && d[1] < d[0])
                        forward = true;
                    else
                        forward = false;
                }
            }

            double startDegree, endDegree;

            if (forward)
            {
                startDegree = d[0];
                endDegree = d[2];
            }

            else
            {
                startDegree = d[2];
                endDegree = d[0];
            }

            //0-120, 120-240, 240-360를 커버
            //original에서 degree increment를 1로 두었을때 선분 2개나 3개로 arc를 그리지만 degreeIncrement를 cint(1)보다 큰 값으로 둘 때에는 arc의 형태로 나타난다.
            original = PolyLineHelper.MakeArc(centeroid, radius, startDegree, endDegree, 1, 1);

            outPoints = new List<PointF>();

            // When built backward, the points are reversed, so the output always runs from the pt1
            // end to the pt3 end.
            if (forward)
            {
                for (int i = 0; i < original.Count; i++)
                    outPoints.Add(original[i]);
            }

            else
            {
                for (int i = original.Count - 1; i >= 0; i--)
                    outPoints.Add(original[i]);
            }

        }

        return ret;
    }

    /// <summary>
    /// percentageOfLength is a fraction from 0 to 1, not 0 to 100. Values ≤ 0 return the first
    /// point, and values ≥ 1 return the last point.
    /// </summary>
    public static PointF PercentagePointOnCurve(IList<PointF> curvPts, double percentageOfLength)
    {
        // curvPts의 존재 여부
        if (curvPts.Count == 0)
            return new PointF(0, 0);

        // 점이 하나일때와 percentage가 비정상일 때 curvPts[0]을 percentage가 1을 넘어갈 때 curvPts의 마지막 점 반환
        if ((((curvPts.Count == 1) || (percentageOfLength <= 0)) && curvPts.Count > 0))
            return curvPts[0];
        if ((percentageOfLength >= 1) && curvPts.Count > 0)
            return curvPts[curvPts.Count - 1];

        PointF pt1, pt2;
        pt1 = curvPts[0];
        int max = curvPts.Count;
        int jj;

        // 길이의 index값은 선분 개수 = 점의 개수 - 1
        double[] len = new double[max - 1];

        // len[k] holds the cumulative length up to the end of segment k. For example, segments of
        // 3 and 4 give [3, 7].
        double len0 = SegmentLengthFloat(curvPts[0], curvPts[1]);

        len[0] = len0;
        for (jj = 1; jj < max - 1; jj++)
        {
            len0 += SegmentLengthFloat(curvPts[jj], curvPts[jj + 1]);
            len[jj] = len0;
        }

        double requiredLen = len0 * percentageOfLength; // 해당 퍼센티지에 해당하는 길이
        double lenSum = requiredLen;
        bool found = false;

        jj = 0;
        // Finds the first segment whose cumulative length reaches the required length.
        while ((!found) && jj < len.Length)
        {
            if (requiredLen - len[jj] <= 0d)
            {
                found = true;
                break;
            }
            jj++;
        }

        if (found)
        {
            double lenGap = 0;
            if (jj == 0) lenGap = len[0];
            else lenGap = len[jj] - len[jj - 1];

            // The position within segment jj is 1 - (remaining length to its end) / (segment
            // length). For example, with [3, 7] and 0.5, the required length is 3.5. That gives jj
            // = 1, and 1 - (7 - 3.5)/4 = 12.5% along the second segment.
            pt1 = PercentagePointOnLine(curvPts[jj], curvPts[jj + 1], (1 - (len[jj] - lenSum) / lenGap) * 100);
        }

        // If no segment is found, the first point is returned.
        return pt1;
    }

    /// <summary>
    /// Returns 0 for a curve with fewer than two points.
    /// </summary>
    public static double CurveLength(IList<PointF> curv)
    {
        double len = 0;

        for (int i = 1; i < curv.Count; i++)
        {
            len += SegmentLengthFloat(curv[i - 1], curv[i]);
        }

        return len;
    }

    /// <summary>
    /// Returns the index of the segment that contains the given fraction (0 to 1) of the total
    /// length. It returns -1 for no points and 0 for a single point or a fraction ≤ 0. For a
    /// fraction ≥ 1, or when no segment is found, it returns Count - 2, the last segment.
    /// </summary>
    public static int SegmentIndexOnCurve(IList<PointF> curvPts, double percentage)
    {
        // curvPts의 존재 여부
        if (curvPts.Count == 0)
            return -1;

        // 점이 하나일때와 percentage가 비정상일 때 curvPts[0]을 percentage가 1을 넘어갈 때 curvPts의 마지막 점 반환
        if ((((curvPts.Count == 1) || (percentage <= 0)) && curvPts.Count > 0))
            return 0;
        if ((percentage >= 1) && curvPts.Count > 0)
            return curvPts.Count - 2;

        PointF pt1;
        pt1 = curvPts[0];
        int max = curvPts.Count;
        int jj;

        // 길이의 index값은 선분 개수 = 점의 개수 - 1
        double[] len = new double[max - 1];

        double len0 = 0;
        for (jj = 0; jj < max - 1; jj++)
        {
            len0 += SegmentLengthFloat(curvPts[jj], curvPts[jj + 1]);
            len[jj] = len0;
        }

        double requiredLen = len0 * percentage; // 해당 퍼센티지에 해당하는 길이
        bool found = false;

        jj = 0;
        while ((!found) && jj < len.Length)
        {
            if (requiredLen - len[jj] <= 0d)
            {
                found = true;
                break;
            }
            jj++;
        }

        if (found)
        {
            return jj;
        }
        else
            return curvPts.Count - 2;

    }
}
