/*
 * Abstract base for elements placed side by side inside a frame. Each element has bounds, a margin
 * and alignments, and subclasses supply sizing, moving, rendering, centering and hiding. The
 * shared helpers work only from Bounds and Margin, so neighbours' bounds must be set before space
 * is computed or overlap is checked.
 */
using System.Drawing;
using System.Linq;
using PE.UDF.Enumerations;
using CymeNia.Common.Framework;
using CymeNia.UDF;

namespace Pipemarkers.Common
{
    public abstract class LayoutElement
    {
        public LayoutOptions LayoutMode { get; set; }

        public RectangleF Bounds { get; protected set; }

        public Thickness Margin { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Tests this element against the union of all following elements' bounds, not against each
        /// one separately. An empty array gives false, and the out rectangle is returned empty in
        /// every case.
        /// </summary>
        public virtual bool IntersectsWith(LayoutElement[] nextElements, out RectangleF rectangle)
        {
            rectangle = new RectangleF();
            if (!nextElements.Any()) return false;

            var unionRectangle = nextElements.First().Bounds;
            foreach (var element in nextElements)
            {
                unionRectangle = RectangleF.Union(unionRectangle, element.Bounds);
            }

            return unionRectangle.IntersectsWith(this.Bounds);
        }

        /// <summary>
        /// Returns the horizontal slot left for this element: it starts after the previous
        /// element's right edge plus its right margin, and it leaves room for every following
        /// element's width and side margins. Example: a frame at x 0 with width 100, a previous
        /// element with Right 20 and right margin 5, and one next element 30 wide with margins 2
        /// and 3 give a slot at x 25 with width |100 - 25 - 35| = 40.
        /// </summary>
        public RectangleF SubstractRectangle(RectangleF frameRectangle, LayoutElement previousElement, LayoutElement[] nextElements)
        {
            double occupiedWidth = 0;
            var width = System.Math.Abs(frameRectangle.Left);
            if (previousElement != null)
            {
                // Проверка на завершенность размещения (нет места на контейнер)
                if (!(previousElement.Bounds.Right.CompareTo(frameRectangle.Right) < 0))
                {
                    return frameRectangle;
                }

                occupiedWidth = previousElement.Bounds.Right + previousElement.Margin.Right;
                frameRectangle.Location = new PointF((float)occupiedWidth, frameRectangle.Top);
            }

            if (nextElements.Any())
            {
                width = (float)System.Math.Abs(frameRectangle.Width - occupiedWidth - nextElements.Sum(item => item.Bounds.Width + item.Margin.Left + item.Margin.Right));
                frameRectangle.Size = new SizeF(width, frameRectangle.Height);

                return frameRectangle;
            }

            width = (float)(frameRectangle.Width - occupiedWidth);
            frameRectangle.Location = new PointF((float)occupiedWidth, frameRectangle.Top);
            frameRectangle.Size = new SizeF(width, frameRectangle.Height);

            return frameRectangle;
        }

        /// <summary>
        /// For the last element, its right edge lands at rect.Right minus its right margin.
        /// Otherwise it sits just left of rect.Left, kept apart by its left margin.
        /// </summary>
        public void AlignHorizontallyRight(RectangleF rect, bool isLastElement)
        {
            var elementLocation = isLastElement ? new PointF((float)(rect.Right - Bounds.Width - Margin.Right), (float)Bounds.Y) : new PointF((float)(rect.Left - Bounds.Width - Margin.Left), (float)Bounds.Y);
            ResetLocation(elementLocation);
        }

        public abstract void ResetSize(SizeF newValue);
        public abstract void ResetLocation(PointF newValue);
        public abstract void Render(CymeNia.UDF.Region region);
        public abstract void CenterVertically(RectangleF frameRectangle);
        public abstract void CenterHorizontally(RectangleF frameRectangle);
        public abstract void Hide();
    }
}
