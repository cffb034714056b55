/*
 * Holds one auto-fitted paragraph with its font size delta and height; the values are read-only
 * from outside and can only be created within this assembly.
 */
using CymeNia.UDF;

namespace PE.Renderers;
public class AutoFitData
{
    public RichTextParagraph Paragraph
    {
        get;
        private set;
    }

    public double FontDelta
    {
        get;
        private set;
    }

    public double Height
    {
        get;
        private set;
    }

    internal AutoFitData(RichTextParagraph paragraph, double fontDelta, double height)
    {
        Paragraph = paragraph;
        FontDelta = fontDelta;
        Height = height;
    }
}
