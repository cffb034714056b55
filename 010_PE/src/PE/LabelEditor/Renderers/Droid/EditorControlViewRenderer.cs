/*
 * Turns raw Android touch events on the editor control into tap, pan and pinch callbacks on the
 * shared EditorControl. One handler, subscribed when the element changes, runs a small state
 * machine over the motion actions. Down records the start point, and Move starts a pan once the
 * first pointer travels more than 4 pixels, then reports per-event deltas in device-independent
 * units. While two pointers are down, the distance between them drives pinch updates. Up completes
 * whichever gesture is active, or reports a tap if there is none, and Pointer2Up ends a pinch and
 * suppresses the tap that would follow. Preview mode ignores all touch.
 */
using Android.Content;
using Android.Views;
using PE.LabelEditor.Mobile;
using PE.Renderers;
using System;

namespace PE.LabelEditor.Renderers.Droid
{
    public sealed class EditorControlViewRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.VisualElementRenderer<Mobile.EditorControl>
    {
        private bool _disposed;

        private Mobile.EditorControl _editorControl;

        /// <summary>
        /// Pointer positions in view pixels. The first pointer's Down point is both the pan origin
        /// and the pinch baseline.
        /// </summary>
        private float DownX1 { get; set; }
        private float DownX2 { get; set; }
        private float DownY1 { get; set; }
        private float DownY2 { get; set; }
        /// <summary>
        /// The last measured distance between the two pointers in view pixels, used as the baseline
        /// for the next pinch step.
        /// </summary>
        private float PinchDist { get; set; }
        private bool IsPanning { get; set; }
        private bool IsPinching { get; set; }
        private bool SuppressTap { get; set; }

        /// <summary>
        /// The last screen-absolute position of the first pointer, used to compute per-event pan
        /// deltas.
        /// </summary>
        float _lastRawX = 0;
        float _lastRawY = 0;
                
        public EditorControlViewRenderer(Context context) : base(context)
        {
            // Tells Android this view has no drawing of its own, so its onDraw is skipped.
            SetWillNotDraw(true);    
        }
        
        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<Mobile.EditorControl> e)
        {
            base.OnElementChanged(e);

            _editorControl = Element;

            Touch += HandleTouch;

            IsPanning = false;
            IsPinching = false;
        }

        private void HandleTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            // Preview mode returns before any gesture state is touched.
            if (_editorControl.DrawMode == DrawMode.Preview)
                return;

            if (e.Event == null)
                return;
            
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    DownX1 = e.Event.GetX();
                    DownY1 = e.Event.GetY();

                    // Raw coordinates are relative to the screen rather than the view, so pan
                    // deltas stay correct even if the view shifts during the pan.
                    _lastRawX = e.Event.RawX;
                    _lastRawY = e.Event.RawY;
                    // A new gesture clears any suppression left over from an earlier pinch.
                    SuppressTap = false;
                    break;

                case MotionEventActions.Up:
                    if (IsPanning)
                    {           
                        IsPanning = false;

                        _editorControl.DoPan(this, new Microsoft.Maui.Controls.PanUpdatedEventArgs(Microsoft.Maui.GestureStatus.Completed, 1));
                    }
                    else if (IsPinching)
                    {
                        _editorControl.Pinched(new PinchGestureArg() { PinchStatus = Microsoft.Maui.GestureStatus.Completed, PinchDist = 0.001f });
                        IsPinching = false;
                    }
                    else if (!SuppressTap)
                    {
                        // Pixels are divided by the display scale to get device-independent units;
                        // for example, GetX of 300 at scale 2 gives X = 150.
                        _editorControl.Touched(new TouchGestureArg() 
                        { 
                            X = e.Event.GetX() / (float)Mobile.DisplayProperties.Display.Scale, 
                            Y = e.Event.GetY() / (float)Mobile.DisplayProperties.Display.Scale, 
                            TouchNumber = 1, 
                            IsLongPress = false 
                        });
                    }
                    break;

                case MotionEventActions.Move:

                    float curX = e.Event.GetX(0);
                    float curY = e.Event.GetY(0);

                    float rawX = e.Event.RawX;
                    float rawY = e.Event.RawY;

                    // xDiff is the total travel since Down and feeds the pan threshold, while
                    // deltaX is the travel since the previous event and feeds the incremental pan
                    // updates.
                    float xDiff = curX - DownX1;
                    float yDiff = curY - DownY1;

                    float deltaX = rawX - _lastRawX;
                    float deltaY = rawY - _lastRawY;

                    _lastRawX = rawX;
                    _lastRawY = rawY;

                    float xDelta;
                    float yDelta;

                    // For example, a raw move of 9 pixels at scale 3 is reported as 3 units.
                    xDelta = (float)(deltaX / Mobile.DisplayProperties.Display.Scale);
                    yDelta = (float)(deltaY / Mobile.DisplayProperties.Display.Scale);

                    if (IsPanning)
                    {
                        _editorControl.DoPan(this, new Microsoft.Maui.Controls.PanUpdatedEventArgs(Microsoft.Maui.GestureStatus.Running, 1, xDelta, yDelta));
                    }
                    else
                    {
                        // The pan starts when travel exceeds 4 pixels on either axis, for example
                        // 3 right and 5 down. The Started event carries no offset, so the delta of
                        // the event that crossed the threshold is not forwarded.
                        if(Math.Abs(xDiff) > 4 || Math.Abs(yDiff) > 4)
                        {
                            IsPanning = true;
                            _editorControl.DoPan(this, new Microsoft.Maui.Controls.PanUpdatedEventArgs(Microsoft.Maui.GestureStatus.Started, 1));
                        }
                    }

                    // The pinch is tracked only with exactly two pointers, and the pan logic above
                    // still runs on pointer 0 during it.
                    if (e.Event.PointerCount == 2)
                    {
                        DownX2 = e.Event.GetX(1);
                        DownY2 = e.Event.GetY(1);

                        double nowDist = Math.Sqrt((Math.Abs(curX - DownX2) * Math.Abs(curX - DownX2)) + (Math.Abs(curY - DownY2) * Math.Abs(curY - DownY2)));

                        // The change in distance is scaled down by 1000; for example, a distance
                        // that grows from 200 to 250 gives PinchScale 0.05 and PinchDist 50.
                        double pinchScale = ((nowDist - PinchDist) / (1000f));
                        // Steps under 1 pixel are not reported, but the baseline is still updated
                        // below, so small movements are dropped rather than accumulated.
                        if (Math.Abs(PinchDist - nowDist) >= 1)
                        {
                            _editorControl.Pinched(new PinchGestureArg() { PinchStatus = Microsoft.Maui.GestureStatus.Running, PinchScale = (float)pinchScale, PinchDist = (float)nowDist - PinchDist });
                            IsPinching = true;
                        }

                        PinchDist = (float)nowDist;
                    }

                break;

                case MotionEventActions.Pointer2Down:
                    DownX2 = e.Event.GetX(1);
                    DownY2 = e.Event.GetY(1);

                    // The starting distance uses the first pointer's Down position, not its
                    // current position.
                    PinchDist = (float)Math.Sqrt((Math.Abs(DownX1 - DownX2) * Math.Abs(DownX1 - DownX2)) + (Math.Abs(DownY1 - DownY2) * Math.Abs(DownY1 - DownY2)));
                    _editorControl.Pinched(new PinchGestureArg() { PinchStatus = Microsoft.Maui.GestureStatus.Started, PinchDist = 0.001f });

                    break;

                case MotionEventActions.Pointer2Up:

                    if (IsPinching)
                    {
                        _editorControl.Pinched(new PinchGestureArg() { PinchStatus = Microsoft.Maui.GestureStatus.Completed, PinchDist = 0.001f });
                        IsPinching = false;
                        // This keeps the later Up of the remaining finger from being reported as a
                        // tap.
                        SuppressTap = true;
                    }

                    break;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            // The touch handler is unsubscribed only on the first disposing call, and the base
            // dispose runs every time.
            if (!_disposed)
            {
                if (disposing)
                {
                    Touch -= HandleTouch;
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
