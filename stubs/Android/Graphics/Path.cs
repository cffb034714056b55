// Stand-in for Mono.Android's Android.Graphics.Path, over SkiaSharp's SKPath.
namespace Android.Graphics
{
    public class Path : Java.Lang.Object
    {
        public enum FillType
        {
            Winding = 0, EvenOdd = 1, InverseWinding = 2, InverseEvenOdd = 3,
        }

        /// <summary>
        /// A Java enum, bound as a class (so it can be disposed, as on a phone).
        /// </summary>
        public sealed class Direction : Java.Lang.Object
        {
            public static readonly Direction Cw = new Direction();
            public static readonly Direction Ccw = new Direction();

            private Direction()
            {
            }
        }

        internal readonly SkiaSharp.SKPath Sk = new SkiaSharp.SKPath();

        /// <summary>
        /// InverseWinding and InverseEvenOdd both become Winding in this stub, while Android keeps
        /// the inverse fill types.
        /// </summary>
        public void SetFillType(FillType ft) => Sk.FillType = ft == FillType.EvenOdd ? SkiaSharp.SKPathFillType.EvenOdd : SkiaSharp.SKPathFillType.Winding;
        public void MoveTo(float x, float y) => Sk.MoveTo(x, y);
        public void LineTo(float x, float y) => Sk.LineTo(x, y);
        public void QuadTo(float x1, float y1, float x2, float y2) => Sk.QuadTo(x1, y1, x2, y2);
        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => Sk.CubicTo(x1, y1, x2, y2, x3, y3);
        public void Close() => Sk.Close();
        public void Reset() => Sk.Reset();
        public void AddRect(RectF rect, Direction dir) => Sk.AddRect(rect.ToSk(), dir == Direction.Cw ? SkiaSharp.SKPathDirection.Clockwise : SkiaSharp.SKPathDirection.CounterClockwise);
        public void AddOval(RectF oval, Direction dir) => Sk.AddOval(oval.ToSk(), dir == Direction.Cw ? SkiaSharp.SKPathDirection.Clockwise : SkiaSharp.SKPathDirection.CounterClockwise);
        public void ComputeBounds(RectF bounds, bool exact) { var b = Sk.Bounds; bounds.Set(b.Left, b.Top, b.Right, b.Bottom); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Sk.Dispose();
        }
    }
}
