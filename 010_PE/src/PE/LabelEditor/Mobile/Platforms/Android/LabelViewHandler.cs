/*
 * Handles the Label view on Android. It draws the label's zones through LabelRenderer into a
 * ContentViewGroupBase, and when the label's parent is a LabelSurface it turns raw touch events
 * into Touched and Pinched calls. ConnectHandler resolves the device, the factory and the renderer
 * and subscribes to touch and ForceDrawEvent; DisconnectHandler unsubscribes both. The private
 * properties carry gesture state from one event to the next. Down records the first finger,
 * Pointer2Down starts a pinch, two-finger Move reports its progress, and Pointer2Up or Up
 * completes it. A tap is raised on Up only if no pinch is running and none was finished by
 * Pointer2Up since the last Down.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using SharedCommonUtilities;
using PE.Renderers;
using System;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Renderers.Droid;
using PE.LabelEditor.Mobile.Messages;
using CommunityToolkit.Mvvm.Messaging;
using CymeNia.Common;
using static CymeNia.Common.DI;

namespace PE.LabelEditor.Mobile.Platforms.Android
{
    /// <summary>
    /// For general pure drawing needs on Android platform
    /// </summary>
    public sealed class LabelViewHandler : Microsoft.Maui.Handlers.ContentViewHandler
    {
        private IDevice _device;
        private Renderers.LabelRenderer _renderer;
        private Label _label;
        private IDrawingContextFactory _dcFactory;

        /// <summary>
        /// The plain X and Y values are in view pixels and the Raw values in screen pixels.
        /// PinchDist is the last finger distance divided by the display scale.
        /// </summary>
        private float DownX1 { get; set; }
        private float DownX2 { get; set; }
        private float DownY1 { get; set; }
        private float DownY2 { get; set; }
        private float LastRawX1 { get; set; }
        private float LastRawY1 { get; set; }
        private float PinchDist { get; set; }
        private float DownRawX1 { get; set; }
        private float DownRawY1 { get; set; }
        private float DownRawX2 { get; set; }
        private float DownRawY2 { get; set; }
        /// <summary>
        /// IsPinching turns on only after a Move reports a pinch. SuppressTap is set when
        /// Pointer2Up completes a pinch and cleared on the next Down.
        /// </summary>
        private bool IsPinching { get; set; }
        private bool SuppressTap { get; set; }

        protected override object CreatePlatformView()
        {
            var view = new ContentViewGroupBase(this.Context) { DrawAction = OnDraw };
            return view;
        }

        protected override void ConnectHandler(object platformView)
        {
            _device = Container.GetInstance<IDevice>();

            _label = (Label)VirtualView;
            _dcFactory = Container.GetInstance<IDrawingContextFactory>();

            if (_label != null)
                _renderer = new PE.LabelEditor.Mobile.Renderers.LabelRenderer();

            // Touch is hooked only for labels placed directly in a LabelSurface; DisconnectHandler
            // checks the same condition to unhook it.
            if (_label?.Parent is LabelSurface)
                ((ContentViewGroup)PlatformView).Touch += HandleTouch;
            if (_label != null) _label.ForceDrawEvent += DoForceDraw;
            IsPinching = false;
        }

        private void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            if (_label == null || _renderer == null)
                return;

            // Skips negative sizes, which MAUI reports before a view has been laid out.
            if (_label.Width < 0 || _label.Height < 0)
                return;

            using (var dc = _dcFactory.CreateDrawingContext(_label.Width, _label.Height, _device.Display.Xdpi, _device.Display.Ydpi))
            {
                var droidDrawingContext = (DroidDrawingContext)dc;
                droidDrawingContext.Canvas = canvas;

                // The renderer receives the label's own DrawMode and the label size set on the
                // context above.
                _renderer.Render(dc, _label, _label.DrawMode);
            }
        }

        void HandleTouch(object sender, global::Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    DownX1 = e.Event.GetX();
                    DownY1 = e.Event.GetY();
                    LastRawX1 = e.Event.RawX;
                    LastRawY1 = e.Event.RawY;

                    DownRawX1 = e.Event.RawX;
                    DownRawY1 = e.Event.RawY;
                    SuppressTap = false;

                    break;
                case MotionEventActions.Up:
                    // Lifting the last finger during a pinch completes it instead of raising a
                    // tap.
                    if (IsPinching)
                    {
                        _label.Pinched(new PinchGestureArg {PinchStatus = GestureStatus.Completed, PinchDist = 0.001f});
                        IsPinching = false;
                    }
                    else if (!SuppressTap)
                        _label.Touched(new TouchGestureArg
                        { X = e.Event.GetX() / (float)DisplayProperties.Display.Scale, Y = e.Event.GetY() / (float)DisplayProperties.Display.Scale, TouchNumber = 1, IsLongPress = false });

                    break;
                case MotionEventActions.Move:
                    // These are the current view positions of the first pointer.
                    float deltaX1 = e.Event.GetX(0);
                    float deltaY1 = e.Event.GetY(0);

                    float rawNewX1 = e.Event.RawX;
                    float rawNewY1 = e.Event.RawY;
                    LastRawX1 = rawNewX1;
                    LastRawY1 = rawNewY1;

                    // Only two-finger moves affect the pinch. A one-finger move only updates the
                    // last raw position.
                    if (e.Event.PointerCount == 2) 
                    {
                        DownX2 = e.Event.GetX(1);
                        DownY2 = e.Event.GetY(1);

                        // The distance uses the current positions of the first and the second
                        // finger.
                        float rawDeltaX = deltaX1 - DownX2;
                        float rawDeltaY = deltaY1 - DownY2;

                        // For example, fingers at (100,100) and (400,500) are 500 px apart, which
                        // is 200 at scale 2.5. With a previous PinchDist of 180, pinchInc is
                        // (200-180)/75 ≈ 0.27 and the reported PinchDist is 20.
                        double distance = Math.Sqrt(Math.Abs(rawDeltaX) * Math.Abs(rawDeltaX) + Math.Abs(rawDeltaY) * Math.Abs(rawDeltaY));
                        distance = distance / DisplayProperties.Display.Scale; 

                        var pinchInc = (distance - PinchDist) / 75f;

                        // Changes of 1 unit or less raise nothing. Because PinchDist is updated
                        // below on every two-finger move, such small steps are dropped, not added
                        // up.
                        if (Math.Abs(PinchDist - distance) > 1)
                        {
                            _label.Pinched(new PinchGestureArg {PinchStatus = GestureStatus.Running, PinchScale = (float)pinchInc,PinchDist = (float)distance - PinchDist});
                            IsPinching = true;
                        }

                        PinchDist = (float)distance;
                    }
                    break;

                case MotionEventActions.Pointer2Down:
                    DownX2 = e.Event.GetX(1);
                    DownY2 = e.Event.GetY(1);

                    // The raw screen position of the second finger is estimated by offsetting its
                    // view position by the first finger's raw-to-view offset.
                    DownRawX2 = DownX2 + (DownRawX1 - DownX1);
                    DownRawY2 = DownY2 + (DownRawY1 - DownY1);

                    // The starting distance, divided by the scale, is the reference the first
                    // two-finger Move compares against.
                    PinchDist = (float)Math.Sqrt(Math.Abs(DownRawX1 - DownRawX2) * Math.Abs(DownRawX1 - DownRawX2)
                                + Math.Abs(DownRawY1 - DownRawY2) * Math.Abs(DownRawY1 - DownRawY2));
                    PinchDist = PinchDist / (float)DisplayProperties.Display.Scale;
                    _label.Pinched(new PinchGestureArg { PinchStatus = GestureStatus.Started, PinchDist = 0.001f });
                    break;

                case MotionEventActions.Pointer2Up:
                    // Lifting the second finger when no pinch was reported leaves a later tap
                    // possible.
                    if (IsPinching != true) break;

                    _label.Pinched(new PinchGestureArg { PinchStatus = GestureStatus.Completed, PinchDist = 0.001f });
                    IsPinching = false;
                    // Blocks the tap that the final Up would otherwise raise for the finger still
                    // down.
                    SuppressTap = true;
                    break;
            }
        }

        private void DoForceDraw(object sender, EventArgs e)
        {
            // Simply call the base implementation to invalidate the surface
            ((ContentViewGroup)PlatformView).Invalidate();
        }

        /// <summary>
        /// Unhooks only when a label was bound, using the same parent check as ConnectHandler.
        /// </summary>
        protected override void DisconnectHandler(object platformView)
        {
            if (_label != null)
            {
                if (_label?.Parent is LabelSurface)
                    ((ContentViewGroup)PlatformView).Touch -= HandleTouch;
                if (_label != null) _label.ForceDrawEvent -= DoForceDraw;
            }

            base.DisconnectHandler(platformView);
        }
    }
}
