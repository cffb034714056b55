// Stand-in for Mono.Android's Android.Text.TextPaint.
namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
        public TextPaint() { }
        public TextPaint(Android.Graphics.PaintFlags flags) : base(flags) { }
        public TextPaint(Android.Graphics.Paint p) : base(p) { }
    }
}
