/*
 * Renders, measures, bounds and auto-fits rich text entities by choosing one of two layout
 * helpers: wrapped text goes to MultiLineTextHelper, all other text to SingleLineTextHelper.
 * Overloads without a document use the entity's own Value. Measure and CalculateBounds replace
 * missing or wrongly typed data with an empty RichTextDocument. Render logs and swallows failures
 * rather than throwing them, apart from a null drawing context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Common.Framework;
using CymeNia.Logging;
using CymeNia.Renderers;
using CymeNia.UDF;
using SharedCommonUtilities;

namespace PE.Renderers
{
    public class RichTextRenderer : IRenderer, ITextRenderer
    {
        /// <summary>
        /// Wrapping alone selects the multi-line helper; no other entity property affects the
        /// choice.
        /// </summary>
        private static bool IsMultilineText(RichTextEntity entity)
        {
            return entity.IsWrapText;
        }

        /// <summary>
        /// The null-context check sits outside the try, so it still throws. Any exception inside,
        /// including a non-RichTextEntity entity, is only logged and nothing is drawn.
        /// </summary>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            if (drawingContext == null) throw new System.ArgumentNullException("drawingContext", "drawingContext cannot be null.");

            try
            {
                //check if the label object is null
                if ((labelObject as RichTextEntity) == null)
                {
                    throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
                }

                var textObject = labelObject as RichTextEntity;

                if (IsMultilineText(textObject))
                {
                    MultiLineTextHelper.Render(drawingContext, textObject, drawMode, renderOverrides);
                }
                else
                {
                    SingleLineTextHelper.Render(drawingContext, textObject, drawMode, renderOverrides);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Renders with the defaults of a new RenderOverride.
        /// </summary>
        public void Render(DrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            this.Render(drawingContext, labelObject, drawMode, new RenderOverride());
        }

        /// <summary>
        /// Measures the entity's own Value and throws ArgumentNullException for anything that is
        /// not a RichTextEntity.
        /// </summary>
        public SizeF Measure(EntityBase labelObject)
        {
            SizeF size = SizeF.Empty;

            //check if the label object is null
            if ((labelObject as RichTextEntity) == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }

            var textObject = labelObject as RichTextEntity;
            size = Measure(textObject, textObject.Value);

            return size;

        }

        /// <summary>
        /// Data that is not a RichTextDocument becomes null here and is then measured as an empty
        /// document.
        /// </summary>
        public SizeF Measure(EntityBase labelObject, object variableData)
        {
            SizeF size = SizeF.Empty;
            var doc = variableData as RichTextDocument;
            size = Measure(labelObject, doc);
            return size;
        }

        /// <summary>
        /// Being static, it needs no renderer instance. A null document is replaced by an empty one
        /// before the helper is chosen.
        /// </summary>
        public static SizeF Measure(EntityBase labelObject, RichTextDocument document)
        {
          
            //check if the label object is null
            if ((labelObject as RichTextEntity) == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }

            var textObject = labelObject as RichTextEntity;

            if (document == null) document = new RichTextDocument();

            if (IsMultilineText(textObject))
            {
                return MultiLineTextHelper.Measure(textObject, document);
            }
            else
            {
                return SingleLineTextHelper.Measure(textObject, document);
            } 
        }

        /// <summary>
        /// Unlike the rectangle renderer, this one excludes rotation by default.
        /// </summary>
        public RectangleF CalculateBounds(EntityBase labelObject)
        {
            return CalculateBounds(labelObject, false);
        }

        public RectangleF CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            var textObject = labelObject as RichTextEntity;
            if (textObject == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }

            return CalculateBounds(textObject, textObject.Value, includeRotation);
        }

        public RectangleF CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            var textObject = labelObject as RichTextEntity;
            if (textObject == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }

            var doc = variableData as RichTextDocument;

            if (doc == null) doc = new RichTextDocument();

            RectangleF bounds = new RectangleF(0, 0, 0, 0);
            // Multi-line bounds keep the helper's position but take their size from
            // CalculateMultilineRestrictedSize.
            if (IsMultilineText(textObject))
            {
                bounds = MultiLineTextHelper.CalculateBounds(textObject, doc);
                bounds.Size = this.CalculateMultilineRestrictedSize(textObject, bounds.Size);
            }
            else
            {
                bounds = SingleLineTextHelper.CalculateBounds(textObject, doc);
            }

            // The enclosing box of the turned bounds is returned; for example, a 100 by 20 box at
            // 90 degrees about its centre becomes 20 by 100.
            if (includeRotation)
            {
                var rectCenter = bounds.GetCenter();
                // A LowerLeft anchor rotates about the lower-left corner of the bounds, not its
                // centre.
                if (textObject.RotationAnchor == PositionPoint.LowerLeft)
                    rectCenter = new PointF(bounds.Left, bounds.Bottom);

                var transform = new RotateTransform(textObject.Rotation, rectCenter.X, rectCenter.Y);
                bounds = transform.TransformBounds(bounds);
            }

            return bounds;
        }

        /// <summary>
        /// Fits the entity's own Value and passes no cache.
        /// </summary>
        public AutoFitResult AutoFitTextToBounds(EntityBase labelObject, SizeF bounds)
        {
            var textObject = labelObject as RichTextEntity;
            if (textObject == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }

            return this.AutoFitTextToBounds(textObject, textObject.Value, bounds, null);
        }

        public AutoFitResult AutoFitTextToBounds(EntityBase labelObject, SizeF bounds, System.Collections.Generic.IDictionary<string, IList<AutoFitData>> cache)
        {
            var textObject = labelObject as RichTextEntity;
            if (textObject == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }
            return this.AutoFitTextToBounds(textObject, textObject.Value, bounds, cache);
        }

        /// <summary>
        /// A NaN width or height throws ArgumentOutOfRangeException before dispatch. The document
        /// goes to the helper as given, without the empty-document fallback used by Measure.
        /// </summary>
        internal AutoFitResult AutoFitTextToBounds(EntityBase labelObject, RichTextDocument doc, SizeF bounds, System.Collections.Generic.IDictionary<string, IList<AutoFitData>> cache)
        {
            var textObject = labelObject as RichTextEntity;
            if (textObject == null)
            {
                throw new System.ArgumentNullException("textObject", "textObject cannot be null.");
            }

            if (double.IsNaN(bounds.Width)) throw new System.ArgumentOutOfRangeException("bounds", "bounds.Width cannot be NaN");
            if (double.IsNaN(bounds.Height)) throw new System.ArgumentOutOfRangeException("bounds", "bounds.Height cannot be NaN");

            if (IsMultilineText(textObject))
            {
                return MultiLineTextHelper.AutoFitTextToBounds(textObject, doc, bounds);
            }
            else
            {
                return SingleLineTextHelper.AutoFitTextToBounds(textObject, doc, bounds);
            }
        }

        /// <summary>
        /// Delegates with true as the second argument.
        /// </summary>
        public Thickness CalculateWhitespace(EntityBase labelObject)
        {
            return this.CalculateWhitespace(labelObject, true);
        }

        /// <summary>
        /// Any text can be drawn, so text data is always valid.
        /// </summary>
        public bool IsDataValid(EntityBase labelObject)
        {
            return true;
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return true;
        }

    }
}
