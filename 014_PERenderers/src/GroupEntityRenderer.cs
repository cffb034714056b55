/*
 * Renders a group entity by handing each child entity to the renderer that RendererFactory returns
 * for the child's TypeId. Every child gets the same drawing context, draw mode and overrides. Cut
 * elements can be left out through an override. Measure and CalculateBounds work from the group's
 * own width, height and position converted from inches to dots, and bounds can also be rotated
 * about their center. Data validation always passes.
 */
using System;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace PE.Renderers
{
    /// <summary>
    /// Draws nothing itself; all visible output comes from the child renderers called in Render.
    /// </summary>
    public class GroupEntityRenderer : IRenderer
    {
        #region IRenderer Implementation

        #region Render Methods

        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            // A new default RenderOverride is passed, so this overload runs the four-argument path
            // with no caller-supplied overrides.
            RenderOverride renderOverrides = new RenderOverride();
            this.Render(drawingContext, labelObject, drawMode, renderOverrides);
        }

        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            // The context is checked before anything else, so no child renderer is ever called
            // with a null context.
            if (drawingContext == null)
                throw new ArgumentNullException("DrawingContext", "DrawingContext cannot be null.");

            // The "as" cast gives null for any non-group entity, and that null is then reported as
            // an InvalidCastException.
            var groupEntity = labelObject as GroupEntity;
            if (groupEntity == null)
            {
                throw new InvalidCastException("labelObject should be a GroupEntity.");
            }

            // Render nothing if not positive printable and not printing
            if (!groupEntity.CanShowOnScreen && drawMode == DrawMode.Design)
                return;

            double width = groupEntity.Width.InchesToDots();
            double height = groupEntity.Height.InchesToDots();
            var size = new System.Drawing.SizeF((float)width, (float)height);

            var position = new System.Drawing.PointF(groupEntity.Position.X.InchesToDots(),
                                                groupEntity.Position.Y.InchesToDots());

            if (renderOverrides.PositionOffset != null)
            {
                position = position.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
            }

            // Children are rendered one by one in EntityList order. An empty list renders nothing
            // and does not throw.
            foreach (var item in groupEntity.EntityList)
            {
                bool render = true;
                // Non-cut children always render. A cut child is skipped only when
                // BDrawGroupEntityCutElements has a value and that value is false. A null value
                // means cut children are drawn.
                if (item.CanCut)
                {
                    if (renderOverrides.BDrawGroupEntityCutElements != null
                        && !(bool)renderOverrides.BDrawGroupEntityCutElements)
                        render = false;
                }
                if (render)
                {
                    // The renderer is chosen per child by TypeId. The unchanged overrides object
                    // is passed on, so settings such as PositionOffset and the cut-element flag
                    // reach every child.
                    var sectionRenderer = RendererFactory.GetRenderer(item.TypeId);
                    sectionRenderer.Render(drawingContext, item, drawMode, renderOverrides);
                }
            }
        }

        #endregion

        #region Measure Methods

        /// <param name="variableData">Not Used</param>
        public System.Drawing.SizeF Measure(EntityBase labelObject, object variableData)
        {
            // Size in dots comes straight from the entity's width and height through InchesToDots.
            // No child entity is consulted.
            return new System.Drawing.SizeF((float)labelObject.Width.InchesToDots(), (float)labelObject.Height.InchesToDots());
        }

        public System.Drawing.SizeF Measure(EntityBase labelObject)
        {
            return new System.Drawing.SizeF((float)labelObject.Width.InchesToDots(), (float)labelObject.Height.InchesToDots());

        }

        #endregion

        #region Calculate Bounds

        /// <summary>
        /// Calculates the bounds of the object.
        /// Includes the rotation of the object.
        /// </summary>
        public System.Drawing.RectangleF CalculateBounds(EntityBase labelObject)
        {
            // The single-argument form always includes rotation.
            return CalculateBounds(labelObject, true);
        }

        public System.Drawing.RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            // A non-null entity that is not a GroupEntity also ends here, and is reported as an
            // ArgumentNullException.
            var groupEntity = labelObject as GroupEntity;
            if (groupEntity == null)
            {
                throw new ArgumentNullException("groupEntity", "groupEntity cannot be null.");
            }

            double width = groupEntity.Width.InchesToDots();
            double height = groupEntity.Height.InchesToDots();
            var size = new System.Drawing.SizeF((float)width, (float)height);

            var position = new System.Drawing.PointF(groupEntity.Position.X.InchesToDots(),
                                                groupEntity.Position.Y.InchesToDots());

            var bounds = new System.Drawing.RectangleF(position, size);

            // Rotation uses the group's Rotation angle and pivots on the center of the unrotated
            // rectangle. TransformBounds then maps that rectangle into the returned bounds.
            if (includeRotation)
            {
                var center = bounds.GetCenter();
                var transform = new RotateTransform(groupEntity.Rotation, center.X, center.Y);
                bounds = transform.TransformBounds(bounds);
            }

            return bounds;
        }

        /// <param name="variableData">Not Used</param>
        public System.Drawing.RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            // variableData is dropped, and the rotation flag is passed through unchanged.
            return CalculateBounds(labelObject, includeRotation);
        }

        #endregion

        #region IDData

        public bool IsDataValid(EntityBase labelObject)
        {
            // A group is valid regardless of its children's data.
            return true;
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return true;
        }

        #endregion

        #endregion
    }
}
