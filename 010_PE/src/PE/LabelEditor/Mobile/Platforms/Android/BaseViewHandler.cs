/*
 * Provides a base MAUI handler that draws a shape on Android. It creates an AndroidBaseView whose
 * draw callback is OnDraw. ConnectHandler binds the shape, subscribes to its ForceDrawEvent, picks
 * a renderer by the shape's ConfigTypeId and resolves a drawing-context factory. DisconnectHandler
 * releases all of these. A forced draw invalidates the platform view, which leads the view back
 * into OnDraw, where the shape's label entity is rendered with RenderOverrides. Subclasses can
 * change either of those two members.
 */
using Android.Views;
using Android.Graphics;
using Microsoft.Maui.Handlers;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Common;
using static CymeNia.Common.DI;
using PE.Renderers;
using PE.LabelEditor.Renderers.Droid;
using SharedCommonUtilities;
using System.Drawing;
using CymeNia.UDF;
using PE.LabelProperties;
using ImageProcessing;
using System;
using Android.Content;


namespace PE.LabelEditor.Mobile.Platforms.Android
{
    /// <summary>
    /// This will be the base class for all the MAUI pure-drawing control handlers 
    /// on Android platform
    /// </summary>
    public abstract class BaseViewHandler<T> : ViewHandler<T, AndroidBaseView>
        where T : ShapeBase
    {
        #region Protected Fields

        protected ShapeBase _shape;
        protected IRenderer _renderer;
        protected IDrawingContextFactory _dcFactory;
        /// <summary>
        /// Static, so it is resolved from the container once for each closed generic type, not once
        /// per handler.
        /// </summary>
        protected static readonly IDevice _device = Container.GetInstance<IDevice>();

        #endregion

        #region Construction

        protected BaseViewHandler() : base(ViewMapper, ViewCommandMapper)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a fresh, empty override on every access; subclasses return their own.
        /// </summary>
        protected virtual RenderOverride RenderOverrides
        {
            get { return new RenderOverride(); }
        }
        protected override AndroidBaseView CreatePlatformView()
        {
            var view = new AndroidBaseView(this.Context) { DrawAction = OnDraw };

            return view;
        }

        protected override void ConnectHandler(AndroidBaseView platformView)
        {
            base.ConnectHandler(platformView);

            // A second connect keeps the existing binding, so ForceDrawEvent is not subscribed
            // twice.
            if (_shape != null) //already connected
                return;
            _shape = (ShapeBase)VirtualView;
            _shape.ForceDrawEvent += DoForceDraw;
            _renderer = RendererFactory.GetRenderer(_shape.ConfigTypeId);
            _dcFactory = Container.GetInstance<IDrawingContextFactory>();
        }

        protected override void DisconnectHandler(AndroidBaseView platformView)
        {
            // The fields are cleared so that a draw arriving after disconnect returns early in
            // OnDraw.
            if (_shape != null) _shape.ForceDrawEvent -= DoForceDraw;
            _shape = null;
            _renderer = null;
            _dcFactory = null;
            base.DisconnectHandler(platformView);
        }

        private void DoForceDraw(object sender, System.EventArgs e)
        {
            // Simply call the base implementation to invalidate the surface
            PlatformView?.Invalidate();
        }

        protected virtual void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            // Nothing is drawn before connect or after disconnect.
            if (_shape == null || _renderer == null)
                return;

            var label = _shape.ParentOfType<Label>();
            // The context is sized to the canvas at the device DPI, and the canvas is attached
            // before Render draws into it. With no Label ancestor, Design mode is used.
            using (var dc = _dcFactory.CreateDrawingContext(canvas.Width, canvas.Height, _device.Display.Xdpi, _device.Display.Ydpi))
            {
                var droidDrawingContext = (DroidDrawingContext)dc;
                droidDrawingContext.Canvas = canvas;

                _renderer.Render(dc, _shape.LabelEntity, label?.DrawMode ?? DrawMode.Design, RenderOverrides);
            }
        }
        #endregion
    }
}
