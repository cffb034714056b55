/*
 * Pairs a rich text paragraph with its measured size and the point where it is drawn; only the
 * location can be set from outside, and height and width read from the size.
 */
using System.Drawing;
using CymeNia.Common;
using CymeNia.UDF;

namespace PE.Renderers
{
    internal class RichTextRenderData
    {
        internal RichTextParagraph Paragraph { get; private set; }
        internal PointF RenderLocation { get; set; }
        internal SizeF ParagraphSizeF { get; private set; }

        internal double ParagraphHeight
        {
            get
            {
                return ParagraphSizeF.Height;
            }
        }

        internal double ParagraphWidth
        {
            get
            {
                return ParagraphSizeF.Width;
            }
        }
    }
}
