/*
 * Represents a text zone: a container whose label entity must be a ZoneContainerEntity and whose
 * children are rich-text lines looked up by line number. Bounds, zone id and wiremark state come
 * from that entity rather than from the children, while editing state and commits are forwarded to
 * the children. Setting DefaultProperties to a new value runs a fit check. If one sample line is
 * taller than the zone, the check drops line spacing first and then shrinks the default font until
 * the line fits, and applies the result to the entity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PE.LabelProperties;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using PE.Renderers;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes.Interfaces;
using PE.LabelProperties.PropertyHolders;
using PointF = System.Drawing.PointF;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile.Shapes
{
    public sealed class StackedTextShape : ShapeContainerBase, IStackedTextShape
    {
        public static readonly Guid GroupTypeGuid = new Guid("B120EE7A-3CEC-47B7-922E-52B5E7366534");

        private DefaultProperties _defaultProperties;

        public IEnumerable<int> SelectedLineNumbers
        {
            get
            {
                // Yields lazily, so the line numbers reflect the selection at enumeration time, in
                // child order; children that are not rich text are skipped.
                foreach (var shape in Shapes)
                {
                    if (shape is IRichTextShape { IsSelected: true } richText)
                    {
                        yield return richText.UdfRichText.LineNumber;
                    }
                }
            }
        }


        /// <summary>
        /// LabelEntity must be a ZoneContainerEntity here, as in ZoneId and the fit check;
        /// otherwise the as-cast gives null and the member access throws.
        /// </summary>
        public bool IsWiremarkMode => (LabelEntity as ZoneContainerEntity).IsWiremarked;

        public override bool IsOpenForEditing
        {
            get
            {
                foreach (var shape in Shapes)
                {
                    //if one of the items in the stack is open for editing
                    //return true
                    if (shape.IsOpenForEditing)
                        return true;
                }

                return false;
            }
        }

        public override ResizeHandleType ResizePattern
        {
            get
            {
                return ResizeHandleType.Both;
            }
            set
            {
                throw new NotSupportedException($"Can't set {ResizePattern} property on this kind of {nameof(StackedTextShape)}.");
            }
        }

        /// <summary>
        /// Taken from the zone entity itself, not computed from the children.
        /// </summary>
        public override RectangleF BoundsInInches => LabelEntity.GetBounds();

        public override Guid ZoneId
        {
            get
            {
                var zoneEntity = LabelEntity as ZoneContainerEntity;
                return zoneEntity.ZoneId;
            }
            set
            {
                var zoneEntity = LabelEntity as ZoneContainerEntity;
                zoneEntity.ZoneId = value;
            }
        }

        public ZoneItem ParentZone { get; set; }

        public override Region Region { get; set; }

        public DefaultProperties DefaultProperties
        {
            get
            {
                return _defaultProperties;
            }
            set
            {
                // Assigning a value equal to the current one skips the fit check.
                if (_defaultProperties != value)
                {
                    _defaultProperties = value;
                    OnDefaultPropertiesChanged(this);
                }
            }
        }

        public StackedTextShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            Region = LabelEntity.ParentRegion;
        }

        public override void CommitEditingChanges()
        {
            // The container's own commit runs first, then each child that is still open for
            // editing.
            base.CommitEditingChanges();

            foreach (var shape in Shapes)
            {
                if (shape.IsOpenForEditing)
                {
                    shape.CommitEditingChanges();
                }
            }
        }

        public RichTextShape GetTextShape(int lineNumber)
        {
            // Returns the first RichTextShape with that line number, or null; children of other
            // types are never checked.
            foreach (var shape in Shapes.OfType<RichTextShape>())
            {
                if (shape.UdfRichText.LineNumber == lineNumber)
                    return shape;
            }

            return null;
        }

        public override bool OnLabelEntityPropertyChanged(AppChangedPropertiesEventArgs e)
        {
            return base.OnLabelEntityPropertyChanged(e);
        }

        public static double GetDefaultLineHeight(DefaultProperties defaultProperties)
        {
            // A throwaway entity built from the defaults with a zero rectangle is measured by the
            // renderer for its type. For example, a measured height of 16 with line spacing 2
            // gives 18, and a missing spacing counts as 0.
            var testEntity = UdfObjectCreationHelper.CreateTextEntity(null, defaultProperties, new RectangleF(0, 0, 0, 0), "Wg");
            var testRenderer = RendererFactory.GetRenderer(testEntity.TypeId) as ITextRenderer;
            var lineHeight = testRenderer.Measure(testEntity);

            double linespacing = defaultProperties.RichTextProperties.LineSpacing.GetValueOrDefault(0d);

            return lineHeight.Height + linespacing;
        }

        public override IShape HitTestInShape(PointF hitPoint)
        {
            return base.HitTestInShape(hitPoint);
        }

        public ZoneContainerEntity GetZoneContainer()
        {
            return LabelEntity as ZoneContainerEntity;
        }

        private static void OnDefaultPropertiesChanged(StackedTextShape shape)
        {
            if (shape == null)
                return;

            var zoneBounds = (shape.LabelEntity as ZoneContainerEntity).RotatedBoundsInDots();

            //need to handle if there is too much text into the text zone
            if (zoneBounds.Height < shape.GetDefaultLineHeight())
            {

                FontProperties fp = shape.DefaultProperties.FontProperties;
                // fontSize is the point size scaled by 96/72, so the fallback of 12 becomes 16;
                // dotSize keeps the unscaled value that the loop steps down.
                double fontSize = fp.FontSize.GetValueOrDefault(12d) * 96d / 72d;
                double dotSize = fp.FontSize.GetValueOrDefault(12d);
                double? lSpace = shape.DefaultProperties.RichTextProperties.LineSpacing;

                // A missing spacing is treated as 0 and is written back as 0 at the end.
                if (lSpace == null) lSpace = 0;

                var sampleEntity = UdfObjectCreationHelper.CreateTextEntity(null, shape.DefaultProperties, new RectangleF(0, 0, 0, 0), "Wg");
                var sampleTextRenderer = RendererFactory.GetRenderer(sampleEntity.TypeId) as ITextRenderer;



                // A zero-height zone skips the loop. If spacing is set, the first pass only drops
                // it to 0 and re-measures; each later pass lowers dotSize by 1 and resizes the
                // sample. For example, a line measuring 22 with spacing 4 in a zone 20 high first
                // loses its spacing, then shrinks until its measure is at most 20.
                while (dotSize > 0 && 
                    (zoneBounds.Height < (sampleTextRenderer.Measure(sampleEntity).Height + lSpace))
                    && zoneBounds.Height > 0)
                {
                    if (lSpace != 0)
                    {
                        lSpace = 0;
                        continue;
                    }
                    dotSize--;
                    fontSize = dotSize * 96d / 72d;
                    // The size is set on the value, on its first paragraph and on that paragraph's
                    // first run so that the next Measure sees it; the sample must have at least
                    // one paragraph with one run.
                    sampleEntity.Value.Font.Size = sampleEntity.Value.Paragraphs[0].Font.Size = sampleEntity.Value.Paragraphs[0].Runs[0].Font.Size = fontSize;

                }

                // Stops a loop that ran down to 0 from saving a zero font size.
                if (dotSize < 1)
                    dotSize = 1;

                // Floor drops a fractional start, so 10.5 stepped down to 9.5 is saved as 9.
                shape.DefaultProperties.FontProperties.FontSize = Math.Floor(dotSize);
                shape.DefaultProperties.RichTextProperties.LineSpacing = lSpace;
                shape.DefaultProperties.Apply(shape.LabelEntity);
            }
        }

        private double GetDefaultLineHeight()
        {
            return GetDefaultLineHeight(DefaultProperties);
        }
    }
}
