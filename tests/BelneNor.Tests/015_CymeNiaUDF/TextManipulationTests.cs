/*
 * Checks the rich-text reshaping helpers: joining a multi-line document into one line, and
 * splitting it into one character per line in the first font. Also checks that a text entity,
 * given new data, takes the new text in its template's formatting.
 */
using CymeNia.UDF;
using Xunit;

namespace BelneNor.Tests.Udf;

public class TextManipulationTests
{
    /// <summary>
    /// The font is set before the text, so paragraphs built from the text use it. The size lets
    /// tests tell fonts apart.
    /// </summary>
    private static RichTextDocument Document(string text, double size = 12)
    {
        var document = new RichTextDocument { Font = new UdfFont("Arial", size) };
        document.Text = text;
        return document;
    }

    [Fact]
    public void HorizontalizeText_JoinsTheLinesIntoOneParagraph()
    {
        RichTextDocument document = Document("Hello\n\nWorld");

        RichTextDocument result = TextManipulationUtilities.HorizontalizeText(document);

        RichTextParagraph paragraph = Assert.Single(result.Paragraphs);
        Assert.Equal("Hello World", result.Text);
        // Runs in the same font are joined; the empty line became the space.
        Assert.Equal(new[] { "Hello", " World" }, paragraph.Runs.Select(r => r.Text));
        // The source keeps its three paragraphs, so a new document was returned.
        Assert.Equal(3, document.Paragraphs.Count);
    }

    [Fact]
    public void HorizontalizeText_KeepsRunsOfAnotherFont()
    {
        RichTextDocument document = Document("Hello\nWorld");
        // Bolding the second line's run makes its font differ, so it stays a separate run. With no
        // empty line between, no space is added.
        document.Paragraphs[1].Runs[0].Font.Bold = true;

        RichTextDocument result = TextManipulationUtilities.HorizontalizeText(document);

        Assert.Equal(new[] { "Hello", "World" }, Assert.Single(result.Paragraphs).Runs.Select(r => r.Text));
        Assert.True(result.Paragraphs[0].Runs[1].Font.Bold);
    }

    [Fact]
    public void HorizontalizeText_SingleLineIsReturnedAsItIs()
    {
        RichTextDocument document = Document("Hello");

        // A single paragraph comes back as the very same instance, not a copy.
        Assert.Same(document, TextManipulationUtilities.HorizontalizeText(document));
    }

    [Fact]
    public void VerticalizeTextMobile_PutsEachCharacterOnItsOwnLineInTheFirstFont()
    {
        // The emoji, two UTF-16 chars, stays on one line. The second line's 8-dot run still comes
        // out at the first font's 20.
        RichTextDocument document = Document("A😀\nB", 20);
        document.Paragraphs[1].Runs[0].Font.Size = 8;

        RichTextDocument result = TextManipulationUtilities.VerticalizeTextMobile(document);

        Assert.Equal(new[] { "A", "😀", "B" }, result.Paragraphs.Select(p => p.Text));
        Assert.All(result.Paragraphs.SelectMany(p => p.Runs), r => Assert.Equal(20, r.Font.Size));
        // The source is left as it was, its lines joined by Environment.NewLine.
        Assert.Equal("A😀" + Environment.NewLine + "B", document.Text);
    }

    [Fact]
    public void RichTextEntity_SetValueFromData_TakesTheTextInTheTemplateFormat()
    {
        var design = new Design();
        var region = new Region { OwnerDesign = design };
        var template = new Region { OwnerDesign = design };
        design.Regions.Add(region);
        design.TemplateRegions.Add(template);
        RichTextEntity templateText = MakeCoreEntities.CreateRichText(template, new System.Drawing.PointF(), "x");
        templateText.Value.Paragraphs[0].Runs[0].Font.Italic = true;
        template.AddLabelEntity(templateText, 0);
        RichTextEntity text = MakeCoreEntities.CreateRichText(region, new System.Drawing.PointF(), "old");
        // TemplateObjectId links the entity to the template entity, which the design reaches
        // through its TemplateRegions.
        text.TemplateObjectId = templateText.ID;

        // Two lines of new text each take the template's italic run format rather than the
        // entity's own.
        text.SetValueFromData(Document("new\nvalue"));

        Assert.Equal("new" + Environment.NewLine + "value", text.Value.Text);
        Assert.All(text.Value.Paragraphs, p => Assert.True(p.Runs[0].Font.Italic));
    }
}
