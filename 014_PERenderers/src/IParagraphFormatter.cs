using PE.UDF.Enumerations;
using CymeNia.UDF;
using System;
using System.Drawing;

namespace PE.Renderers;

/// <summary>
/// Equivalent of <see cref="IParagraphSource"/> for TextFormatter.
/// Wraps <see cref="TextFormatter"/>'s <see cref="TextFormatter.FormatParagraph"/> method which lays
/// out a paragraph, returning a list of lines and a source. TextFormatter is an abstract class with a static Create
/// method and a build in implementation (see TextFormatterImp.cs in the reference source). In order to make
/// TextFormatter mockable and make our code unit testable, we need to create an adapter for TextFormatter to be
/// consumed by a paragraph renderer. 
/// </summary>
public interface IParagraphFormatter
{
	/// <summary>
	/// Lays out a <see cref="RichTextParagraph"/>, equivalent of <see cref="TextFormatter.FormatParagraph"/>.
	/// </summary>
	void LayoutParagraph(RichTextParagraph paragraph, float maxLineWidth, TextWrapping wrapping, TextAlignment alignment);

	/// <summary>
	/// Gets the number of lines in the paragraph. Equivalent to <see cref="TextParagraph.GetLineCount"/>. 
	/// </summary>
	int GetLineCount();

	/// <summary>
	/// The members below take a line index, which must be less than GetLineCount() after
	/// LayoutParagraph has run.
	/// </summary>
	TextLine GetLine(int index);

	bool HasOverflowed(int index);

	/// <summary>
	/// Returns a shortened form of a line that overflowed, to be passed to Draw. HasCollapsed
	/// reports whether collapsing happened.
	/// </summary>
	TextLine CollapseLine(int index);

	bool HasCollapsed(int index);

	int TextStart(int index);
	int TextLength(int index);
	float Height(int index);

	float Width(int index, bool hasCollapsed);

	float WidthIncludingTrailingWhitespace(int index);
	float Baseline(int index);
	float WhiteSpaceTop(int index);
	float WhiteSpaceBottom(int index);
	float CollapsedWidth(int index);
	int CollapsedEndIndex(int index);
	void Draw(int index, DrawingContext drawingContext, PointF location, TextLine collapsedLine);
	/// <summary>
	/// Checks that the formatter matches the expected implementation identified by the given guid.
	/// </summary>
	bool VerifyVersion(Guid guid);
}
