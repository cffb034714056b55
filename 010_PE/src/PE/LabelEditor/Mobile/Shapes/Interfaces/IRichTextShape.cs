/*
 * Rich text shape that exposes its RichTextEntity, its document value and a line-height
 * calculation, plus text support.
 */
using CymeNia.UDF;

//Resources/Shapes/IRichTextShape.cs

namespace PE.LabelEditor.Mobile.Shapes.Interfaces
{
    public interface IRichTextShape : IShape, ISupportText
    {
        RichTextEntity UdfRichText { get; }

        RichTextDocument Value { get; set; }

        double CalculateLineHeight();

        void InvalidateRichTextEditBoxPosition();
    }
}
