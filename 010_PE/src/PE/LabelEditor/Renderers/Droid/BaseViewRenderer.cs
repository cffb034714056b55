/*
 * Redraws a MAUI shape's Android view whenever the shape raises ForceDrawEvent. The handler is
 * attached to the first non-null element and detached on Dispose.
 */
using System;
using Android.Content;
using Android.Graphics;

using PE.LabelEditor.Mobile.Shapes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Renderers.Droid
{
    public abstract class BaseViewRenderer<T> : Microsoft.Maui.Controls.Handlers.Compatibility.VisualElementRenderer<T> where T : ShapeBase
    {
        private IShape _shape;

        protected BaseViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(global::Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<T> e)
        {
            base.OnElementChanged(e);

            // Once a shape is held, later element changes neither subscribe again nor switch to
            // the new element.
            if (_shape != null) return;

            _shape = e.NewElement;

            if (_shape != null) _shape.ForceDrawEvent += DoForceDraw;
        }

        protected override void Dispose(bool disposing)
        {
            if (_shape != null) _shape.ForceDrawEvent -= DoForceDraw;
            base.Dispose(disposing);
        }

        private void DoForceDraw(object sender, EventArgs e)
        {
            // Invalidate marks the view for redraw.
            Invalidate();
        }
    }
}
