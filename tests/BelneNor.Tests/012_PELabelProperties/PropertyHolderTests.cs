/*
 * Tests the property panel's holders, which read values from selected entities and write edits
 * back to them. SelectionProperties takes one SelectedLabel's entities, shows only the values they
 * share, and writes changes back on ApplyChanges. A handler on AppChangingPropertiesEvent can
 * cancel that write. EntityPropertyHolder, RectanglePropertyHolder and BarcodePropertyHolder are
 * also used directly, first with LoadFromEntities and then with ApplyChangesToEntities. Each test
 * builds its entities in memory; the constructor registers the UDF services in the shared
 * container, so the class runs in the DI collection.
 */
using System.Drawing;
using BelneNor.Tests.Udf;
using CymeNia.Common;
using CymeNia.UDF;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.UDF.Enumerations;
using Xunit;

namespace BelneNor.Tests.LabelProperties;

[Collection(nameof(DI))]
public class PropertyHolderTests
{
    public PropertyHolderTests()
    {
        UdfTestServices.Register();
    }

    /// <summary>
    /// Puts the entities on SelectedLabel 0 and passes a one-label list to SetSelection, the form
    /// the panel takes.
    /// </summary>
    private static SelectionProperties Select(params EntityBase[] entities)
    {
        var label = new SelectedLabel(0);
        foreach (EntityBase entity in entities)
            label.SelectedEntities.Add(entity);
        var selection = new SelectionProperties();
        selection.SetSelection(new List<SelectedLabel> { label });
        return selection;
    }

    /// <summary>
    /// A RichTextEntity whose document holds the given text.
    /// </summary>
    private static RichTextEntity Text(string text)
    {
        var entity = new RichTextEntity();
        entity.Value.Text = text;
        return entity;
    }

    [Fact]
    public void Selection_ReadsWhatTheEntitiesShare_AndWritesEditsThroughToThem()
    {
        RichTextEntity text = Text("ABC\nDEF");
        text.ForeColor = Color.Red;
        var rectangle = new RectangleEntity { ForeColor = Color.Red, Width = 2, Height = 1 };
        SelectionProperties selection = Select(text, rectangle);

        // A text and a rectangle together have only EntityBase as their common type.
        Assert.Equal(typeof(EntityBase), selection.SelectionType);
        Assert.Equal(Color.Red, selection.LabelEntityProperties.ForeColor);
        // The shared red reads back as red. Width is not common to the selection, so it reads
        // null.
        Assert.Null(selection.LabelEntityProperties.Width);
        // Newlines in the document are shown with Environment.NewLine.
        Assert.Equal("ABC\nDEF".Replace("\n", Environment.NewLine), selection.RichTextProperties.Value);
        Assert.False(selection.IsChanged());

        selection.LabelEntityProperties.ForeColor = Color.Blue;
        selection.RichTextProperties.HorizontalAlignment = HorizontalAlignment.Center;
        selection.RichTextProperties.LineSpacing = 12;
        // ApplyChanges returns true when it has written edits.
        Assert.True(selection.ApplyChanges());

        Assert.Equal(Color.Blue, text.ForeColor);
        Assert.Equal(Color.Blue, rectangle.ForeColor);
        // The width was not edited, so it stays 2.
        Assert.Equal(2.0, rectangle.Width);
        Assert.Equal(TextAlignment.Center, text.Value.TextAlignment);
        Assert.All(text.Value.Paragraphs, p => Assert.Equal(TextAlignment.Center, p.TextAlignment));
        // Points on the panel, dots (96 to the inch) on the paragraph.
        Assert.All(text.Value.Paragraphs, p => Assert.Equal(16.0, p.LineSpacing));
        // The write clears the changed state.
        Assert.False(selection.IsChanged());

        // Reload reads the entities again: the alignment comes back as Center and the spacing as
        // 12 points, from 16 dots.
        selection.Reload();
        Assert.Equal(HorizontalAlignment.Center, selection.RichTextProperties.HorizontalAlignment);
        Assert.Equal(12.0, selection.RichTextProperties.LineSpacing);
    }

    [Fact]
    public void Selection_AnEditOfJustifiedTextKeepsItJustified()
    {
        RichTextEntity text = Text("ABC");
        text.Value.TextAlignment = TextAlignment.Justify;
        SelectionProperties selection = Select(text);

        // Only the line spacing is edited, so the Justify alignment, which the panel's
        // HorizontalAlignment is not shown to hold, must survive the write.
        selection.RichTextProperties.LineSpacing = 12;
        selection.ApplyChanges();

        Assert.Equal(TextAlignment.Justify, text.Value.TextAlignment);
    }

    [Fact]
    public void Selection_AVetoedChangeWritesNothing()
    {
        var rectangle = new RectangleEntity { ForeColor = Color.Red };
        SelectionProperties selection = Select(rectangle);
        // The handler vetoes every change.
        selection.AppChangingPropertiesEvent += (sender, e) => e.Cancel = true;

        selection.LabelEntityProperties.ForeColor = Color.Blue;

        // A vetoed apply returns null, not false, and the entity keeps red.
        Assert.Null(selection.ApplyChanges());
        Assert.Equal(Color.Red, rectangle.ForeColor);
    }

    [Fact]
    public void Composite_ItsCloneSetsTheRichTextDocumentAsItDoes()
    {
        var composite = new CompositeLabelEntityProperties { RichTextDocument = Text("OLD").Value };
        RichTextEntity text = Text("NEW");

        ((CompositeLabelEntityProperties)composite.Clone()).ApplyTo(text);

        Assert.Equal("OLD", text.Value.Text);
    }

    [Fact]
    public void EntityHolder_UnchangedHolderWritesNothing()
    {
        var a = new RectangleEntity { ForeColor = Color.Red };
        var holder = new EntityPropertyHolder();
        holder.LoadFromEntities(new EntityBase[] { a });

        // The entity changes after the load. An apply with no edits must leave it green, so only
        // edited properties are written.
        a.ForeColor = Color.Green;
        holder.ApplyChangesToEntities();

        Assert.Equal(Color.Green, a.ForeColor);
    }

    /// <summary>
    /// Width 2 and height 1 are widened to 3. With AllowSizing the 2:1 aspect gives 3 / 2 = 1.5;
    /// with AllowStretching the height stays 1. The holder's own Height follows the entity.
    /// </summary>
    [Theory]
    [InlineData(SizingType.AllowSizing, 1.5)]
    [InlineData(SizingType.AllowStretching, 1.0)]
    public void EntityHolder_ImageKeepsItsAspectUnlessItStretches(SizingType sizing, double expectedHeight)
    {
        var image = new ImageEntity { SizeType = sizing };
        image.Width = 2;
        image.Height = 1;
        var holder = new EntityPropertyHolder();
        holder.LoadFromEntities(new EntityBase[] { image });

        holder.Width = 3;
        holder.ApplyChangesToEntities();

        Assert.Equal(3.0, image.Width);
        Assert.Equal(expectedHeight, image.Height, 6);
        Assert.Equal(expectedHeight, holder.Height.Value, 6);
    }

    [Fact]
    public void RectangleHolder_MixedFillReadsAsUnknown_AndAFillIsWrittenToAll()
    {
        var filled = new RectangleEntity { IsFilled = true };
        var empty = new RectangleEntity { IsFilled = false };
        // The unfilled rectangle sits inside a group, so the holder must look into the group's
        // members.
        var group = new GroupEntity();
        group.AddEntity(empty);
        var holder = new RectanglePropertyHolder();

        holder.LoadFromEntities(new EntityBase[] { filled, group });
        // One member filled and one not, so Filled reads null.
        Assert.Null(holder.Filled);

        holder.Filled = true;
        holder.ApplyChangesToEntities();

        // Setting Filled reaches the grouped rectangle as well as the loose one.
        Assert.True(empty.IsFilled);
        Assert.True(filled.IsFilled);
    }

    [Fact]
    public void FontHolder_ClearingSubscriptPutsTheRunsBackOnTheBaseline()
    {
        RichTextEntity text = Text("H2O");
        // The document's first run starts as subscript.
        text.Value.Paragraphs[0].Runs[0].Font.BaselineAlignment = BaselineAlignment.Subscript;
        SelectionProperties selection = Select(text);

        selection.FontProperties.Subscript = false;
        selection.ApplyChanges();

        // Clearing Subscript sets the run's baseline alignment to Baseline.
        Assert.Equal(BaselineAlignment.Baseline, text.Value.Paragraphs[0].Runs[0].Font.BaselineAlignment);
    }

    [Fact]
    public void BarcodeHolder_AHeightEditReachesBarcodesWhoseDifferingValuesItKeeps()
    {
        var a = new BarcodeEntity { Value = "123" };
        var b = new BarcodeEntity { Value = "456" };
        var holder = new BarcodePropertyHolder();
        // The two values differ, so the holder has no single value to write back.
        holder.LoadFromEntities(new EntityBase[] { a, b });

        holder.Height = 0.5;
        holder.ApplyChangesToEntities();

        Assert.Equal((0.5, 0.5), (a.Height, b.Height));
        // Both barcodes get the new height, and each keeps its own value.
        Assert.Equal(("123", "456"), (a.Value, b.Value));
    }
}
