using Android.Graphics;
using Android.Text;
using Java.Lang;
using PE.Fonts;
using PE.TextLayoutEngine;
using CymeNia.Common.Framework.ExtensionMethods;
using CymeNia.UDF;
using System.Collections.Immutable;
using static Android.Graphics.Paint;

namespace PE.TextRendering.Droid
{
    /// <summary>
    /// Wraps an Android TextPaint and FontMetricsInt as ITextMetrics. Dispose releases both the
    /// paint and the metrics.
    /// </summary>
    public class FontStyleContext : ITextMetrics, System.IDisposable
    {
        private readonly FontMetricsInt _metrics;
        /// <summary>
        /// Emoji widths are scaled by this factor. Because the field is static and mutable,
        /// changing it affects every instance.
        /// </summary>
        public static float DroidEmojiScale = 0.8f;

        public FontStyleContext(TextPaint textPaint, Typeface typeface, FontMetricsInt metrics)
        {
            TextPaint = textPaint;
            TypeFace = typeface;
            _metrics = metrics;
        }

        public TextPaint TextPaint { get; }

        public Typeface TypeFace { get; }

        public FontMetricsInt Metrics => _metrics;

        float ITextMetrics.Leading => _metrics.Leading;

        float ITextMetrics.Top => _metrics.Top;

        float ITextMetrics.Ascent => _metrics.Ascent;

        float ITextMetrics.Descent => _metrics.Descent;

        float ITextMetrics.Bottom => _metrics.Bottom;

        /// <summary>
        /// Writes one width per UTF-16 code unit. An emoji's full width goes on its first unit and
        /// its remaining units get 0, so the sum over the string still equals its measured width.
        /// </summary>
        void ITextMetrics.GetTextWidths(string text, float[] widths)
        {
            int count = 0;

            var textDataList = text.SplitStringIntoTextAndEmojiData(true);

            foreach (var textData in textDataList)
            {
                if (textData.IsEmoji)
                {
                    // apparently a 0.8 scale is the right scale to allow more characters to fit in a smaller region. yup
                    widths[count++] = DroidEmojiScale * TextPaint.MeasureText(textData.Text, 0, textData.Text.Length);

                    // Droid emoji counts as two c# chars so have to fill in extra width for the second character
                    // that we are not using
                    for (int j = 1; j < textData.Text.Length && count < widths.Length; j++)
                        widths[count++] = 0;
                }
                else
                {
                    widths[count++] = TextPaint.MeasureText(textData.Text, 0, textData.Text.Length);
                }
            }
        }

        #region Dispose support

        private bool _disposed;

        ~FontStyleContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Perform actual cleanup of managed and/or unmanaged resources
        /// </summary>
        /// <param name="disposing">true if called during explicit <see cref="Dispose()"/>, false if during finalizer</param>
        public virtual void Dispose(bool disposing)
        {
            // Disposal runs once. _disposed is set even if releasing a resource throws.
            if (_disposed) return;

            try
            {
                TextPaint?.Dispose();
                _metrics?.Dispose();
            }
            finally
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Call <see cref="Dispose(bool)"/> and request GC to skip finalization of this instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }

}
