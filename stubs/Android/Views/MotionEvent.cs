// Stand-in for Mono.Android's Android.Views.MotionEvent: a touch with its pointers' positions.
namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly (float X, float Y)[] _pointers;

        MotionEvent(MotionEventActions action, (float X, float Y)[] pointers, float offsetX, float offsetY)
        {
            Action = action;
            _pointers = pointers;
            RawX = pointers[0].X + offsetX;
            RawY = pointers[0].Y + offsetY;
        }

        /// <summary>A touch at view coordinates; the raw (screen) position adds the view's offset.</summary>
        public static MotionEvent Obtain(MotionEventActions action, float offsetX, float offsetY, params (float X, float Y)[] pointers) => new MotionEvent(action, pointers, offsetX, offsetY);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int PointerCount => _pointers.Length;
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => _pointers[0].X;
        public float GetY() => _pointers[0].Y;
        public float GetX(int pointerIndex) => _pointers[pointerIndex].X;
        public float GetY(int pointerIndex) => _pointers[pointerIndex].Y;
    }
}
