// Stand-in for Mono.Android's Android.Views.MotionEventActions.
namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Pointer2Down = 261, Pointer2Up = 262, Mask = 255,
    }
}
