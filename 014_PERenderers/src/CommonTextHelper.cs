/*
 * Measures and lays out rich text through a shared TextFormatter, and turns text objects into
 * outline geometry for weeding. CalculateTextMetrics formats each paragraph and walks its lines.
 * It sums their heights, keeps the widest and, when asked, the top and bottom whitespace.
 * CalculateMetricsWithMargins and CalculateSizeWithMargins build on those numbers to account for
 * trimmed margins, renderer whitespace and height adjustment. CalculateLines returns per-line
 * sizes in inches from its own formatter. Layout passes run under one lock, because a formatter
 * keeps the last paragraph it formatted between the format call and the line reads.
 */
using Microsoft.Maui.Controls.Shapes;
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using RectangleF = System.Drawing.RectangleF;
using SizeF = System.Drawing.SizeF;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;
using WeedingType = CymeNia.UDF.Enumerations.WeedingType;

namespace PE.Renderers
{
	public static class CommonTextHelper
	{
		/// <summary>
		/// Serializes each format-then-read sequence, so two threads cannot format different
		/// paragraphs on the same formatter and read each other's lines.
		/// </summary>
		private static readonly object Locker = new object();

		private const double ApproximationTolerance = 0.001;

		#region Constants

		public const double EMPTY_TEXT_WIDTH = 10;
		internal const double DEFAULT_FONT_HINTING_SIZE = 12f;
		/// <summary>
		/// Layout width used for NoWrap text and for a missing wrap width, and the cap applied to
		/// any requested wrap width.
		/// </summary>
		public const double MAX_PARAGRAPH_WIDTH = 3579139.0;

		// This represents the smallest allowed font size.
		internal const double MinFontSize = 1.3333333333333333;

		// The size of the increment to use when incrementing/decrementing the font size during the initial rough autofit.
		// We need a larger increment here to adjust the text quickly.
		internal const double IncrementFontSizeFine = 0.19999999999999998;
		internal const double IncrementFontSizeRough = 6.666666666666667;

		#endregion

		#region Library abstract class declarations
		/// <summary>
		/// Shared formatter for the overloads that pass no formatter or a null one; created once in
		/// the static constructor and used in this class only inside the Locker lock.
		/// </summary>
		private static TextFormatter TextFormatter { get; set; }
		#endregion

		#region Constructors
		static CommonTextHelper()
		{
			TextFormatter = PE.Renderers.TextFormatter.Create();
		}
		#endregion

		/// <summary>
		/// Underlines every 6 and 9 in runs that are not already underlined. Each such run is cut
		/// into pieces at those digits and replaced in place by new runs. Pieces holding a 6 or 9
		/// get an underlined copy of the font; the others get a plain copy. Example: if a split
		/// yields "10", "6" and "x", only the "6" run has Underline set.
		/// </summary>
		public static void Underline6And9(RichTextDocument doc)
		{
			// Materialized first because the loop below removes and inserts runs, which would
			// disturb the lazy iterator that is still walking the same run collections.
			List<RichTextRun> List_of_RichTextRuns_to_split_for_underline_6and9 = GetRunsToSplitForUnderline6And9(doc).ToList();
			foreach (var runToSplit in List_of_RichTextRuns_to_split_for_underline_6and9) {
				// Neighbours and parent are read before the run is removed, so the replacements
				// can be placed where it stood.
				var previousRun = runToSplit.PreviousRun;
				var nextRun = runToSplit.NextRun;
				var parent = runToSplit.Parent;
				var textSplitList = RichTextRun.SplitTextInRun(runToSplit, new string[] { "6", "9" });
				List<RichTextRun> richTextRuns = new List<RichTextRun>();
				foreach (var text in textSplitList) {
					var r = new RichTextRun {
						Text = text
					};
					// Each piece gets its own font clone, so setting Underline on one changes
					// neither the source run nor the other pieces.
					r.Font = (UdfFont)runToSplit.Font.Clone();
					if (text.Contains("6") || text.Contains("9")) {
						r.Font.Underline = true;
					}
					richTextRuns.Add(r);
				}
				parent.Runs.Remove(runToSplit);
				// With a previous run, each new run goes after the last one placed, which keeps
				// the split order.
				if (previousRun != null) {
					foreach (var newRun in richTextRuns) {
						parent.Runs.InsertAfter(previousRun, newRun);
						previousRun = newRun;
					}
				} else if (nextRun != null) {
					// Inserting each piece just ahead of the same next run also keeps their order.
					foreach (var newRun in richTextRuns) {
						parent.Runs.InsertBefore(nextRun, newRun);
					}
				} else {
					// The run was alone in its paragraph, so the first piece is added and the rest
					// are chained after it.
					RichTextRun prevRun = null;
					foreach (var newRun in richTextRuns) {
						if (prevRun == null) {
							parent.Runs.Add(newRun);
						} else {
							parent.Runs.InsertAfter(prevRun, newRun);
						}
						prevRun = newRun;
					}
				}
			}
		}
		/// <summary>
		/// Uses the shared formatter without whitespace measurement; overflow collapse stays on
		/// through the full overload's default.
		/// </summary>
		public static TextMetrics CalculateTextMetrics(RichTextDocument doc, TextWrapping textWrapping, double? wrapWidth)
		{
			return CalculateTextMetrics(TextFormatter, doc, textWrapping, wrapWidth, false);
		}

		public static TextMetrics CalculateTextMetrics(RichTextDocument doc, TextWrapping textWrapping, double? wrapWidth, bool measureWhitespace)
		{
			return CalculateTextMetrics(TextFormatter, doc, textWrapping, wrapWidth, measureWhitespace);
		}

		/// <summary>
		/// The measure that fitting (AutoFitEngine) takes: whole lines, none collapsed nor narrowed to the wrap
		/// width, so a word wider than the box counts at its full width and the size fitted draws it whole.
		/// </summary>
		public static TextMetrics CalculateTextMetrics(TextFormatter formatter, RichTextDocument doc, TextWrapping textWrapping, double? wrapWidth)
		{
			return CalculateTextMetrics(formatter, doc, textWrapping, wrapWidth, false, false);
		}

		/// <summary>
		/// Lays out each paragraph and accumulates the document's size. Height is the sum of all
		/// line heights plus paragraph line spacing, Width is the widest line and Start is the
		/// smallest line start. With measureWhitespace and NoWrap, TopWhitespace comes from the
		/// document's first line. collapse decides two things: whether overflowed WrapWithOverflow
		/// lines are collapsed, and whether the final width is capped at the wrap width.
		/// </summary>
		public static TextMetrics CalculateTextMetrics(TextFormatter formatter, RichTextDocument doc, TextWrapping textWrapping, double? wrapWidth, bool measureWhitespace, bool collapse = true)
		{
			lock (Locker)
			{
				if (formatter == null)
				{
					formatter = TextFormatter;
				}

				TextMetrics metrics = new TextMetrics();

				if (doc.Paragraphs.Count == 0)
				{
					doc.Text = string.Empty;
				}
				var first = true;
				var firstParagraph = true;
				foreach (RichTextParagraph paragraph in doc.Paragraphs)
				{
					double paragraphFontSize = paragraph.Runs.Count == 1 ? paragraph.Runs[0].Font.Size : paragraph.Font.Size;

					var last = doc.Paragraphs.Last() == paragraph;

					// Example: a wrapWidth of 200 is used as given. Null, or any value above
					// MAX_PARAGRAPH_WIDTH, lays the paragraph out at MAX_PARAGRAPH_WIDTH.
					double width = (wrapWidth.HasValue && wrapWidth.Value <= MAX_PARAGRAPH_WIDTH) ? wrapWidth.Value : MAX_PARAGRAPH_WIDTH;
					formatter.FormatRichTextParagraph(paragraph, width, textWrapping, paragraph.TextAlignment);
					int numLines = formatter.GetNumberOfLines();

					for (int i = 0; i < numLines; i++)
					{
						// Each line is read and disposed in the same iteration, while the
						// formatter still holds this paragraph's layout.
						TextLine textLine = formatter.GetLine(i);
						try
						{
							switch (textWrapping)
							{
								case TextWrapping.NoWrap:
									if (measureWhitespace)
									{
										if (first)
										{
											metrics.TopWhitespace = CalculateTopWhitespace(textLine);
											first = false;
										}
										// Assigned for every line of the last paragraph, so the
										// final line's bottom whitespace is what remains.
										if (last)
										{
											metrics.BottomWhitespace = CalculateBottomWhitespace(textLine);
										}
									}
									break;
								case TextWrapping.WrapWithOverflow:
									// The collapsed line replaces the original, which is disposed
									// here. The outer finally disposes the collapsed line, since
									// textLine now refers to it.
									if (textLine.HasOverflowed && collapse)
									{
										var t = textLine;
										try
										{
											textLine = textLine.Collapse();
										}
										finally
										{
											t.Dispose();
										}
									}
									break;
							}

							metrics.Height += textLine.Height;
							// NoWrap lines count trailing whitespace toward the width; the other
							// modes use the plain line width.
							metrics.Width = Math.Max(metrics.Width, textWrapping == TextWrapping.NoWrap ? textLine.WidthIncludingTrailingWhitespace : textLine.Width);
							metrics.Start = Math.Min(metrics.Start, textLine.Start);
						}
						finally
						{
							textLine.Dispose();
						}
					}

					// NaN spacing counts as 0. Spacing is added once per paragraph, except that a
					// negative spacing on the first paragraph is skipped. Example: two paragraphs
					// each with spacing -2 add -2 in total, while spacing 3 on both adds 6.
					double linespacing = (double.IsNaN(paragraph.LineSpacing)) ? 0 : paragraph.LineSpacing;
					if(!firstParagraph || linespacing >= 0)
						metrics.Height += linespacing;
					firstParagraph = false;
				}

				// Reports the capped requested width, or the measured width when no wrap width was
				// given.
				metrics.WrapWidth = wrapWidth.HasValue ? Math.Min(wrapWidth.Value, MAX_PARAGRAPH_WIDTH) : metrics.Width;

				// Example: wrapWidth 100 and a widest line of 130 under Wrap give Width 100 when
				// collapse is on. Through the fitting overload, which passes collapse false, they
				// give 130.
				if (collapse && (textWrapping == TextWrapping.Wrap || textWrapping == TextWrapping.WrapWithOverflow))
				{
					metrics.Width = Math.Min(metrics.WrapWidth, metrics.Width);
				}

				return metrics;
			}
		}

		/// <summary>
		/// For each paragraph, returns each line's height, baseline and width including trailing
		/// whitespace, converted back to inches, plus whether the line collapsed. wrapWidth is in
		/// inches and must have a value unless textWrapping is NoWrap, because it is read through
		/// Value. Passing the same paragraph twice makes result.Add throw on the duplicate key.
		/// </summary>
		public static Dictionary<RichTextParagraph, List<TextLineMetrics>> CalculateLines(IEnumerable<RichTextParagraph> paragraphs, TextWrapping textWrapping, double? wrapWidth = null)
		{
			var result = new Dictionary<RichTextParagraph, List<TextLineMetrics>>();
			lock (Locker)
			{
				var width = textWrapping == TextWrapping.NoWrap ? MAX_PARAGRAPH_WIDTH : wrapWidth.Value.InchesToDots();

				// A fresh formatter is created for this call and disposed at its end.
				using (TextFormatter formatter = PE.Renderers.TextFormatter.Create())
				{
					foreach (var paragraph in paragraphs)
					{
						List<TextLineMetrics> textLineMetricsList = new List<TextLineMetrics>();

						formatter.FormatRichTextParagraph(paragraph, width, textWrapping, paragraph.TextAlignment);
						int numLines = formatter.GetNumberOfLines();
						for (int i = 0; i < numLines; i++)
						{
							var textLine = formatter.GetLine(i);
							try
							{
								// Unlike in CalculateTextMetrics, overflowed lines under
								// WrapWithOverflow are always collapsed here.
								if (textWrapping == TextWrapping.WrapWithOverflow && textLine.HasOverflowed)
								{
									var t = textLine;
									try
									{
										textLine = textLine.Collapse();
									}
									finally
									{
										t.Dispose();
									}
								}

								bool lastLine = i == (numLines - 1);

								textLineMetricsList.Add(new TextLineMetrics
								{
									HasCollapsed = textLine.HasCollapsed,
									Height = textLine.Height.DotsToInches(),
									BaseLine = textLine.Baseline.DotsToInches(),
									Width = textLine.WidthIncludingTrailingWhitespace.DotsToInches()
								});
							}
							finally
							{
								textLine.Dispose();
							}
						}

						result.Add(paragraph, textLineMetricsList);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Adds the text renderer's whitespace on all four sides, plus the object's height
		/// adjustment converted from points to dots, to a measured text size. The renderer
		/// registered for TypeId must implement ITextRenderer. A negative total height becomes 1.5
		/// rather than 0; a negative width becomes 0.
		/// </summary>
		internal static void CalculateSizeWithMargins(RichTextEntity textObject, SizeF textSizeF, out double width, out double height)
		{
			var __textRenderer = RendererFactory.GetRenderer(textObject.TypeId) as ITextRenderer;
			var whiteSpace = __textRenderer.CalculateWhitespace(textObject);

			height = textSizeF.Height;

			var whiteSpacesHeight = whiteSpace.Top + whiteSpace.Bottom;

			whiteSpacesHeight += textObject.HeightAdjustment.PointsToDots();

			height += whiteSpacesHeight;
			if (height < 0) height = 1.5;

			width = textSizeF.Width;
			var whiteSpacesWidth = whiteSpace.Left + whiteSpace.Right;
			width += whiteSpacesWidth;
			if (width < 0) width = 0;
		}

		/// <summary>
		/// Lazily yields the runs that are not underlined but contain a 6 or 9, in paragraph and
		/// run order.
		/// </summary>
		private static IEnumerable<RichTextRun> GetRunsToSplitForUnderline6And9(RichTextDocument document)
		{	
			foreach (var paragraph in document.Paragraphs)
			{
				foreach (var run in paragraph.Runs)
				{
					if (!run.Font.Underline)
					{
						if (run.Text.Contains("6") || run.Text.Contains("9"))
						{
							yield return run;
						}
					}
				}
			}
		}

		private static double CalculateTopWhitespace(TextLine textLine)
		{
			return textLine.WhiteSpaceTop;
		}

		private static double CalculateBottomWhitespace(TextLine textLine)
		{
			return textLine.WhiteSpaceBottom;
		}

		/// <summary>
		/// Builds the weeding outline as rectangles around the text, then flattens them into one
		/// PathGeometry with tolerance 0.001. Weed_Last_Line gives one rectangle for the whole
		/// measured document; Weed_By_Item gives one per non-blank paragraph. Any other weeding
		/// type gives an empty group. left and top place the outline, and totalBounds supplies the
		/// width used for alignment.
		/// </summary>
		public static PathGeometry GetTextOutlinesGeometry(RichTextEntity textObject, double left, double top, RectangleF totalBounds)
		{
			const double approximationTolerance = 0.001;

			var geometriesCollection = new List<Geometry>();

			// Expand/condense text geometry
			var geometryScaleFactor = textObject.ExpandCondensePercentage / 100d;

			// Widths are divided by the expand/condense factor, the percentage over 100. Example:
			// 200% gives factor 2, so with a bounds width of 100 and a measured width of 60,
			// centred text moves right by (50 - 30) / 2 = 10 and the rectangle is 30 wide.
			if (textObject.Weeding == WeedingType.Weed_Last_Line)
			{
				var textRenderer = RendererFactory.GetRenderer(textObject.TypeId) as ITextRenderer;
				var textSize = ((IRenderer)textRenderer).Measure(textObject, textObject.Value);

				double geometryLeft = left;
				// The whole block is aligned by its first paragraph, so the document needs at
				// least one paragraph.
				var alignment = textObject.Value.Paragraphs.First().TextAlignment;
				if (alignment == TextAlignment.Center)
				{
					geometryLeft += (totalBounds.Width / geometryScaleFactor - textSize.Width / geometryScaleFactor) / 2d;
				}
				else if (alignment == TextAlignment.Right)
				{
					geometryLeft += totalBounds.Width / geometryScaleFactor - textSize.Width / geometryScaleFactor;
				}

				var geometryWrapRect = new RectangleF(
					(float)geometryLeft,
					(float)top,
					(float)(textSize.Width / geometryScaleFactor),
					textSize.Height);

				// Publish text outline geometry
				var rectangleGeometry = new RectangleGeometry(geometryWrapRect);
				geometriesCollection.Add(rectangleGeometry);
			}
			else if (textObject.Weeding == WeedingType.Weed_By_Item)
			{
				// Running top offset that stacks each paragraph's rectangle below the previous
				// one.
				double accumulatedWrapTop = 0;

				foreach (var paragraph in textObject.Value.Paragraphs)
				{
					// Each paragraph is measured alone by placing it in a single-paragraph
					// document.
					var paragraphDocument = new RichTextDocument();
					paragraphDocument.Paragraphs.Add(paragraph);

					var textRenderer = RendererFactory.GetRenderer(textObject.TypeId) as ITextRenderer;
					var paragraphSize = ((IRenderer)textRenderer).Measure(textObject, paragraphDocument);

					double lineLeft = left;
					if (paragraph.TextAlignment == TextAlignment.Center)
					{
						lineLeft += (totalBounds.Width / geometryScaleFactor - paragraphSize.Width / geometryScaleFactor) / 2d;
					}
					else if (paragraph.TextAlignment == TextAlignment.Right)
					{
						lineLeft += totalBounds.Width / geometryScaleFactor - paragraphSize.Width / geometryScaleFactor;
					}

					var geometryWrapRect = new RectangleF(
						(float)lineLeft,
						(float)(top + accumulatedWrapTop),
						(float)(paragraphSize.Width / geometryScaleFactor),
						paragraphSize.Height);

					accumulatedWrapTop += paragraphSize.Height;
					// Negative line spacing pulls the next paragraph up; positive spacing is not
					// added. Example: heights of 20 and 20 with spacing -5 on the first place the
					// second rectangle at top + 15.
					accumulatedWrapTop = paragraph.LineSpacing < 0 ? accumulatedWrapTop + paragraph.LineSpacing : accumulatedWrapTop;

					// Whitespace-only paragraphs still advance the offset but publish no
					// rectangle.
					if (!string.IsNullOrEmpty(paragraph.Text.Trim()))
					{
						// Publish text outline geometry
						var rectangleGeometry = new RectangleGeometry(geometryWrapRect);
						geometriesCollection.Add(rectangleGeometry);
					}
				}
			}

			var geometryGroup = new GeometryGroup();
			foreach (var geometry in geometriesCollection)
			{
				geometryGroup.Children.Add(geometry);
			}

			PathGeometry unitedRect = GeometryHelper.FlattenGeometry(geometryGroup, approximationTolerance);

			return unitedRect;
		}

		/// <summary>
		/// Measures the document without wrapping and subtracts the top and bottom whitespace from
		/// its height. That whitespace is measured only when the entity trims vertical margins.
		/// </summary>
		internal static TextMetrics CalculateMetricsWithMargins(RichTextDocument textValueForCalculateMetrics, double? wrapWidth, RichTextEntity entity)
		{
			bool trimMargins = entity.TrimVerticalMargins;

			var tandv = CalculateTextMetrics(textValueForCalculateMetrics, TextWrapping.NoWrap, wrapWidth, trimMargins);

			tandv.Height = tandv.Height - (tandv.BottomWhitespace + tandv.TopWhitespace);

			// Applies when this is a template instance whose template also trims margins. The
			// reference text is the saved TemplateValueText string if present, otherwise the
			// template's own text. It is measured in the template's formatting (forCalc) and in
			// this document's formatting (tmpTm). Each half-height shift is floored at 0, and
			// their absolute difference is added. Example: trimmed height 20, reference heights 30
			// and 10: tmpTmtopShift = 15 - 5 = 10, targetTopShift = 15 - (20 - 5) = 0, so the
			// height becomes 30.
			if (trimMargins && entity.IsTemplate)
			{
				var templateEntity = entity.GetTemplateEntity<RichTextEntity>(); ;
				if (templateEntity.TrimVerticalMargins)
				{
					var newentity = templateEntity.Clone() as RichTextEntity;
					var templateValueText = "TemplateValueText";
					if (templateEntity.ContainsStringPropertyKey(templateValueText))
					{
						var savedText = templateEntity.GetStringProperty(templateValueText);
						newentity.Value.Text = savedText;
					}
					var forCalc = CalculateTextMetrics(newentity.Value, TextWrapping.NoWrap, wrapWidth, true);
					// The reference text is measured on a clone of this document with that text
					// put in place.
					var doc = textValueForCalculateMetrics.Clone();
					doc.Text = newentity.Value.Text;
					var tmpTm = CalculateTextMetrics(doc, TextWrapping.NoWrap, wrapWidth, true);

					var forCalcActualHeight = forCalc.Height - forCalc.TopWhitespace - forCalc.BottomWhitespace;
					var tmpTmActualHeight = tmpTm.Height - tmpTm.BottomWhitespace - tmpTm.TopWhitespace;
					var tmpTmtopShift = forCalcActualHeight / 2 - tmpTmActualHeight / 2;

					var targetBottom = tandv.Height - tmpTmActualHeight / 2;
					var targetTopShift = forCalcActualHeight / 2 - targetBottom;

					if (tmpTmtopShift < 0)
					{
						tmpTmtopShift = 0;
					}
					if (targetTopShift < 0)
					{
						targetTopShift = 0;
					}
					tandv.Height += Math.Abs(targetTopShift - tmpTmtopShift);
				}
			}

			return tandv;
		}
	}
}
