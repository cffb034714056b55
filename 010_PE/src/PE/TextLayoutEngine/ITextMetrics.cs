//Common/TextLayout/TextMetrics.cs
namespace PE.TextLayoutEngine
{
    /// <summary>
    /// Font metrics source; GetTextWidths fills a caller-supplied widths array for the given text.
    /// </summary>
    public interface ITextMetrics
    {
        void GetTextWidths(string text, float[] widths);
        float Leading { get; }
        float Top { get; }
        float Ascent { get; }
        float Descent { get; }
        float Bottom { get; }
    }
}
