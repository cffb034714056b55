// Stand-in for Mono.Android's Android.Graphics.DashPathEffect.
namespace Android.Graphics
{
    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase)
        {
            Sk = SkiaSharp.SKPathEffect.CreateDash(intervals, phase);
        }
    }
}
