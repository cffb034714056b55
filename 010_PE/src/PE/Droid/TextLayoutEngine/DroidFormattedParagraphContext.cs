/*
 * Measures and draws one rich-text paragraph with Android paint objects, using the device's
 * horizontal DPI as the measurement DPI. SetupFontStylesMap fills a FontStylesMap with the
 * paragraph's fonts, and the two lookup overrides then resolve a run's or the paragraph's paint
 * from that map. GetTextBounds and Draw both work on the FontStyleContext returned by those
 * lookups. Dispose releases the map and resets the laid-out paragraph state.
 */
using System;
using System.Drawing;
using Android.Graphics;
using Android.OS;
using PE.LabelEditor.Renderers.Droid;
using PE.Renderers;
using PE.TextLayoutEngine;
using PE.TextRendering.Droid;
using PE.UDF.Enumerations;
using CymeNia.Common;
using CymeNia.UDF;
using SharedCommonUtilities;
using CymeNia.Common.Framework.ExtensionMethods;
using System.Linq;
using CymeNia.Logging;
using Rect = Android.Graphics.Rect;

namespace PE.Droid.TextLayoutEngine
{
	/// <summary>
	/// Formatted text paragraph that measures and draws its text with Android paint objects.
	/// </summary>
	public class DroidFormattedParagraphContext : FormattedParagraphContextBase, IDisposable
    {
        /// <summary>
        /// Measurement DPI is the device DPI, so MeasurementToDeviceScale is always 1.
        /// </summary>
        protected override float MeasurementDPI => DeviceDpiX;

        public float DeviceDpiX
        {
            get
            {
                // The DPI is held in static fields, so it is read once from the IDevice display
                // and then shared by every instance.
                if (!_initializedDeviceDpiX)
                {
					IDevice device = CymeNia.Common.DI.Container.GetInstance<IDevice>();
					_deviceDpiX = (float)device.Display.Xdpi;
					_initializedDeviceDpiX = true;
                }

                return _deviceDpiX;
            }
        }

        /// <summary>
        /// For example, an Xdpi of 320 gives 320 / 96 ≈ 3.33 here and 96 / 320 = 0.3 for
        /// DeviceToStandardScale.
        /// </summary>
        protected override float StandardToDeviceScale => DeviceDpiX / 96f;

        protected override float DeviceToStandardScale => 96f / DeviceDpiX;

        public override float MeasurementToDeviceScale => DeviceDpiX/MeasurementDPI;

        public override float MeasurementToStandardScale => 96f / MeasurementDPI;

        public override float StandardToMeasurementScale => MeasurementDPI / 96f;

        private static bool _initializedDeviceDpiX = false;
        private static float _deviceDpiX = 0.0f;
		private bool disposed = false;

        private FontStylesMap _fontStylesMap;

        public DroidFormattedParagraphContext() : base()
        {
            // The map gets the measurement DPI, so each TextPaint's text size is in device pixels.
            _fontStylesMap = new FontStylesMap(MeasurementDPI);
        }

        protected override void SetupFontStylesMap()
        {
            // TrimFontStyles(10) clears the map only when it already holds 10 or more styles, so
            // smaller sets carry over from one paragraph to the next.
            _fontStylesMap.TrimFontStyles(10);
            _fontStylesMap.AddFontStylesForParagraph(_paragraph);
        }

        protected override ITextMetrics GetFontStyleContexForRun(RichTextRun run, out UdfFont font)
        {
            // The run's own font is tried first and the parent paragraph's font second, and font
            // reports which of the two was used.
            return _fontStylesMap.Lookup(run.Font, run.Parent.Font, out font);
        }

        protected override ITextMetrics GetFontStyleContexForParagraph(out UdfFont font)
        {
            return _fontStylesMap.Lookup(null, _paragraph.Font, out font);
        }

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		/// <summary>
		/// A repeated call returns early. The finally block nulls the map and sets the flag even if
		/// disposing the map throws. After that, the layout is reset to NotLaidOut under a fresh
		/// version Guid.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			try
			{
				_fontStylesMap.Dispose();
			}
			finally
			{
				_fontStylesMap = null;

				// Mark as disposed.
				disposed = true;
			}

            _state = FormattedParagraphState.NotLaidOut;
            _version = Guid.NewGuid();
            _paragraph = null;
            _paragraphText = null;
            _formattedTextLines = null;
            _paragraphCharInfo = null;

            GC.SuppressFinalize(this);
		}

		~DroidFormattedParagraphContext()
		{
			Dispose(false);
		}

		#region ITextLayoutEngine implementation

        protected override RectangleF GetTextBounds(ITextMetrics textMetricsInterface, string text, int start, int  length)
        {
            FontStyleContext fontStyleContext = textMetricsInterface as FontStyleContext;

			Rect rectangle = new Rect();

			// Text and emoji segments are measured separately because emoji heights are scaled
			// differently.
			var segments = text.Substring(start, length).SplitStringIntoTextAndEmojiData(true).ToList();
			double height = 0;

			foreach (var textWithEmoji in segments)
			{
				fontStyleContext.TextPaint.GetTextBounds(textWithEmoji.Text, 0, textWithEmoji.Text.Length, rectangle);

				if (textWithEmoji.IsEmoji)
				{
					// Emoji height is multiplied by DroidEmojiScale, and the tallest segment wins;
					// with no segments the height stays 0.
					height = Math.Max(height, rectangle.Height() * FontStyleContext.DroidEmojiScale);
				}
				else
				{
					height = Math.Max(height, rectangle.Height());
				}
			}

			// Android's end index is exclusive, hence start + length. Left, top and width come
			// from the whole range, while height keeps the segment maximum.
			fontStyleContext.TextPaint.GetTextBounds(text, start, start + length, rectangle);

			return new RectangleF(rectangle.Left, rectangle.Top, rectangle.Width(), (float)height);
		}

		protected override void Draw(DrawingContext drawingContext, ITextMetrics textMetrics, UdfFont font, System.Drawing.Color textColor, string text, int startIndex, int stopIndex, float left, float top, float baselineOffset, float measurementDPI)
		{
			DroidDrawingContext droidDrawingContext = drawingContext as DroidDrawingContext;
			FontStyleContext fontStyleContext = textMetrics as FontStyleContext;
			// The TextPaint belongs to the shared font map, so its color is saved here and
			// restored after drawing.
			Android.Graphics.Color originalColor = fontStyleContext.TextPaint.Color;

			// Set the color of the font to be drawn and draw it.
			fontStyleContext.TextPaint.Color = new Android.Graphics.Color { A = textColor.A, R = textColor.R, G = textColor.G, B = textColor.B };
			droidDrawingContext.DrawString(fontStyleContext.TextPaint, text, left, top + baselineOffset, startIndex, stopIndex, measurementDPI);

			// Reset the color of the font to be drawn.
			fontStyleContext.TextPaint.Color = originalColor;
		}

		#endregion
	}
}
