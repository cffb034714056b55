/*
 * Renders entities through RendererFactory onto the SkiaSharp surface and checks where ink lands:
 * inside each entity's computed bounds and nowhere else. It also checks that auto-fit shrinks rich
 * text while keeping its runs' font sizes in the same ratio. xUnit builds a new instance per test,
 * so the constructor gives each test a fresh DI container. The DI collection keeps these tests
 * from running alongside others that replace that static container.
 */
using System.Drawing;
using CymeNia.Common;
using CymeNia.UDF;
using PE.Renderers;
using SkiaSharp;
using Xunit;

namespace BelneNor.Tests.Renderers;

[Collection(nameof(DI))]
public class RendererTests
{
    public RendererTests()
    {
        RenderTestServices.Register();
    }

    [Fact]
    public void Render_TextFrameAndBarcode_InkOnlyWhereTheyStand()
    {
        Region region = RenderTestServices.NewRegion();
        RichTextEntity text = MakeCoreEntities.CreateRichText(region, new PointF(0.25f, 0.2f), "HELLO");
        text.Value.Paragraphs[0].Runs[0].Font.Size = 24;
        RectangleEntity frame = MakeCoreEntities.CreateRectangle(region, new RectangleF(2.5f, 0.5f, 1f, 0.4f));
        BarcodeEntity barcode = MakeCoreEntities.CreateBarcode(region, new RectangleF(0.25f, 1.1f, 2f, 0.6f));
        barcode.BarcodeType = BarcodeType.Code128;
        barcode.Value = "BELNENOR-42";

        using SKBitmap bitmap = RenderTestServices.Render(new EntityBase[] { text, frame, barcode }, 4, 2);

        RectangleF textBounds = RendererFactory.GetRenderer(text.TypeId).CalculateBounds(text);
        RectangleF frameBounds = RendererFactory.GetRenderer(frame.TypeId).CalculateBounds(frame);
        // The frame's line is centred on its edge.
        float halfLine = (float)(frame.LineThickness * 96 / 2);
        // Inflating by half the line width on each side covers the part of the stroke outside the
        // edge. For example, a LineThickness of 0.02 adds 0.96 dots per side.
        frameBounds.Inflate(halfLine, halfLine);
        RectangleF barcodeBounds = RendererFactory.GetRenderer(barcode.TypeId).CalculateBounds(barcode);
        Assert.False(RenderTestServices.InkBounds(bitmap, textBounds).IsEmpty);
        Assert.False(RenderTestServices.InkBounds(bitmap, frameBounds).IsEmpty);
        Assert.False(RenderTestServices.InkBounds(bitmap, barcodeBounds).IsEmpty);
        // InkOutside also allows one dot around each area, so only ink beyond that margin counts.
        Assert.Equal(0, RenderTestServices.InkOutside(bitmap, textBounds, frameBounds, barcodeBounds));
    }

    [Fact]
    public void AutoFit_ShrinkingTextKeepsTheRunsInProportion()
    {
        Region region = RenderTestServices.NewRegion();
        RichTextEntity text = MakeCoreEntities.CreateRichText(region, new PointF(0.25f, 0.2f), "BIG");
        RichTextRun big = text.Value.Paragraphs[0].Runs[0];
        big.Font.Size = 24;
        RichTextRun small = big.Clone();
        small.Text = " small";
        small.Font.Size = 12;
        text.Value.Paragraphs[0].Runs.Add(small);
        var renderer = (ITextRenderer)RendererFactory.GetRenderer(text.TypeId);
        SizeF size = renderer.CalculateBounds(text).Size;

        // Halving both sides forces a shrink. The runs' 24 to 12 ratio must stay at 2 to within
        // three decimal places.
        renderer.AutoFitTextToBounds(text, new SizeF(size.Width / 2, size.Height / 2));

        Assert.True(big.Font.Size < 24);
        Assert.Equal(2.0, big.Font.Size / small.Font.Size, 3);
    }
}
