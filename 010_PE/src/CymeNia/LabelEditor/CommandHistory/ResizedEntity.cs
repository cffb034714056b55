/*
 * Holds a before-and-after snapshot of one entity's size, position, end points, density and,
 * optionally, rich text, and moves the entity between the two states. ToNewSize and ToPreviousSize
 * place the entity and then scale it from its current size to the stored size. They replace the
 * text only when a text snapshot exists. HasChanges tells whether the two snapshots differ by at
 * least a small tolerance in any component.
 */
using CymeNia.UDF;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ResizedEntity
    {
        /// <summary>
        /// Full record without text snapshots; PreviousText and NewText stay null, so applying it
        /// never touches an entity's text.
        /// </summary>
        public ResizedEntity(EntityBase labelEntity, SizeF previousSizeF, SizeF newSizeF, PointF previousPosition, PointF newPosition, PointF previousPoint1, PointF newPoint1, PointF previousPoint2, PointF newPoint2, double previousDensity, double newDensity)
        {
            LabelEntity = labelEntity;
            PreviousSizeF = previousSizeF;
            NewSizeF = newSizeF;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;
            PreviousPoint1 = previousPoint1;
            NewPoint1 = newPoint1;
            PreviousPoint2 = previousPoint2;
            NewPoint2 = newPoint2;
            PreviousDensity = previousDensity;
            NewDensity = newDensity;
        }

        /// <summary>
        /// A resize that moves and sizes the entity only; its end points and density stay as they are.
        /// </summary>
        public ResizedEntity(EntityBase labelEntity, SizeF previousSizeF, SizeF newSizeF, PointF previousPosition, PointF newPosition)
            : this(labelEntity, previousSizeF, newSizeF, previousPosition, newPosition, PointF.Empty, PointF.Empty, PointF.Empty, PointF.Empty, 0, 0)
        {
        }

        /// <summary>
        /// Same as the first constructor plus rich-text snapshots, which ToNewSize and
        /// ToPreviousSize assign when the entity is a RichTextEntity.
        /// </summary>
        public ResizedEntity(EntityBase labelEntity, SizeF previousSizeF, SizeF newSizeF, PointF previousPosition, PointF newPosition, PointF previousPoint1, PointF newPoint1, PointF previousPoint2, PointF newPoint2, double previousDensity, double newDensity, RichTextDocument previousText, RichTextDocument newText)
        {
            LabelEntity = labelEntity;
            PreviousSizeF = previousSizeF;
            NewSizeF = newSizeF;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;
            PreviousPoint1 = previousPoint1;
            NewPoint1 = newPoint1;
            PreviousPoint2 = previousPoint2;
            NewPoint2 = newPoint2;
            PreviousDensity = previousDensity;
            NewDensity = newDensity;
            PreviousText = previousText;
            NewText = newText;
        }

        public EntityBase LabelEntity { get; }
        public SizeF PreviousSizeF { get; }
        public PointF PreviousPosition { get; }
        public SizeF NewSizeF { get; }
        public PointF NewPosition { get; }
        public PointF PreviousPoint1 { get; }
        public PointF NewPoint1 { get; }
        public PointF PreviousPoint2 { get; }
        public PointF NewPoint2 { get; }
        public double PreviousDensity { get; }
        public double NewDensity { get; }   
        public RichTextDocument PreviousText { get; }
        public RichTextDocument NewText { get; }

        public void ToNewSize()
        {
            //This is done for every object to deal with potential issues of switching between pixels and inch ratios, otherwise errors appear between entities when shifting back and forth.
            LabelEntity.Position = NewPosition;
            // The factor passed to Resize is the target over the current size: a current width of
            // 50 and a NewSizeF.Width of 100 pass 2.0, so the target is computed from whatever
            // size the entity has now.
            double Width = NewSizeF.Width / LabelEntity.Width;
            double Height = NewSizeF.Height / LabelEntity.Height;
            LabelEntity.Resize(Width, Height);

            // A null text snapshot leaves the current text as it is, so size-only records keep the
            // entity's existing text.
            if (LabelEntity is RichTextEntity t)
                if (NewText != null)
                    t.Value = NewText;
        }
        public void ToPreviousSize()
        {
            //This is done for every object to deal with potential issues of switching between pixels and inch ratios, otherwise errors appear between entities when shifting back and forth.
            LabelEntity.Position = PreviousPosition;
            // Same ratio as in ToNewSize but toward PreviousSizeF: a current width of 100 and a
            // previous width of 50 pass 0.5.
            double Width = PreviousSizeF.Width / LabelEntity.Width;
            double Height = PreviousSizeF.Height / LabelEntity.Height;
            LabelEntity.Resize(Width, Height);

            if (LabelEntity is RichTextEntity t)
                if (PreviousText != null)
                    t.Value = PreviousText;
        }

        /// <summary>
        /// Checks size, position, both end points and density in turn and stops at the first
        /// difference; any non-null text snapshot counts as a change, even if both texts are equal.
        /// </summary>
        public bool HasChanges()
        {
            if (HasChanges(NewSizeF, PreviousSizeF))
                return true;
            else if (HasChanges(NewPosition, PreviousPosition))
                return true;
            else if (HasChanges(NewPoint1, PreviousPoint1))
                return true;
            else if (HasChanges(NewPoint2, PreviousPoint2))
                return true;
            else if (HasChanges(NewDensity, PreviousDensity))
                return true;
            else if (NewText != null || PreviousText != null)
                return true;

            return false;

        }

        /// <summary>
        /// Each dimension is compared on its own, so a change in height alone is enough.
        /// </summary>
        private bool HasChanges(SizeF sz1, SizeF sz2)
        {
            return HasChanges(sz1.Height, sz2.Height) || HasChanges(sz1.Width, sz2.Width);
        }
        private bool HasChanges(PointF pt1, PointF pt2)
        {
            return HasChanges(pt1.X, pt2.X) || HasChanges(pt1.Y, pt2.Y);
        }

        /// <summary>
        /// Default tolerance of 0.01: widths 10.000 and 10.005 differ by 0.005 and count as
        /// unchanged, while 10.000 and 10.02 count as changed.
        /// </summary>
        private bool IsEffectivelyZero(double delta) => IsEffectivelyZero(delta, 0.01);
        private bool IsEffectivelyZero(double delta, double tolerance)
        {
            if (delta == 0.0)
                return true;
            // A NaN delta fails this comparison as well, so it is treated as a change.
            if (Math.Abs(delta) < tolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Float components of SizeF and PointF are widened to double before the subtraction.
        /// </summary>
        private bool HasChanges(double val1, double val2)
        {
            var delta = val1 - val2;

            return !IsEffectivelyZero(delta);
        }
    }
}
