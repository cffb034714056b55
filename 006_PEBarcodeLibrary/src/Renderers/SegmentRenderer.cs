/*
 * Draws and measures barcode bars from sequences of blocks, where each block is either thin or
 * wide and either filled or empty. Widths come from the thin and wide block widths held in fields
 * and settable through virtual accessors, and every bar uses the same block height. Drawing walks
 * the blocks left to right, merging consecutive filled blocks into one rectangle and emitting it
 * when an empty block or the end of the sequence is reached.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.Renderers;

namespace PE.BarcodeLibrary.Renderers;

public class SegmentRenderer
{
    private double _thinBlockWidth;

    private double _wideBlockWidth;

    private double _blockHeight;

    public SegmentRenderer(double thinBlockWidth, double wideBlockWidth, double blockHeight)
    {
        _thinBlockWidth = thinBlockWidth;
        _wideBlockWidth = wideBlockWidth;
        _blockHeight = blockHeight;
    }

    public virtual double GetThinBlockWidth()
    {
        return _thinBlockWidth;
    }

    public virtual void SetThinBlockWidth(double thinBlockWidth)
    {
        _thinBlockWidth = thinBlockWidth;
    }

    public virtual double GetWideBlockWidth()
    {
        return _wideBlockWidth;
    }

    public virtual void SetWideBlockWidth(double wideBlockWidth)
    {
        _wideBlockWidth = wideBlockWidth;
    }

    public virtual double GetBlockHeight()
    {
        return _blockHeight;
    }

    public virtual void SetBlockHeight(double blockHeight)
    {
        _blockHeight = blockHeight;
    }

    /// <summary>
    /// A single block's size is the thin or wide width by the shared block height.
    /// </summary>
    public virtual SizeF Measure(Block block)
    {
        return new SizeF(
                block.IsWide() ? (float)_wideBlockWidth :
                (float)_thinBlockWidth, (float)_blockHeight);
    }

    public virtual SizeF Measure(Block[] blocks)
    {
        var width = blocks.Sum(block => block.IsWide() ? _wideBlockWidth : _thinBlockWidth);
        return new SizeF((float)width, (float)_blockHeight);
    }

    public virtual SizeF Measure(Segment segment)
    {
        // Uses the segment's block counts instead of walking its blocks, so the result matches
        // summing each block's width.
        var width = (segment.GetThinBlockCount() * _thinBlockWidth) +
                     (segment.GetWideBlockCount() * _wideBlockWidth);

        return new SizeF((float)width, (float)_blockHeight);
    }

    public virtual void Draw(DrawingContext drawingContext, Brush brush,
        Pen pen, IList<Block> blocks)
    {
        // x tracks the running left edge, starting at 0, so this overload always draws from the
        // origin at top 0.
        var x = 0.0;
        var rectangle = new RectangleF(0, 0, 0, (float)_blockHeight);
        Block? previousBlock = null;

        for (int i = 0; i < blocks.Count; i++)
        {
            var block = blocks[i];
            var width = block.IsWide() ? _wideBlockWidth : _thinBlockWidth;

            if (block.IsFilled())
            {
                // Adjacent filled blocks widen one rectangle instead of drawing one rectangle per
                // block; with thin 1 and wide 3, thin filled then wide filled gives one bar 4
                // wide.
                rectangle.Width += (float)width;

                // A run that reaches the end has no following empty block to trigger drawing, so
                // it is drawn here.
                if (i == blocks.Count - 1) // if this is the last block draw the rectangle
                {
                    drawingContext.DrawRectangle(brush, pen, 
                        new RectangleF(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height));
                }

            }
            else
            {
                // if previous wasn't a black draw the rectangle.
                if (previousBlock != null && previousBlock.IsFilled())
                {
                    drawingContext.DrawRectangle(brush, pen,
                        new RectangleF(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height));
                }

                // The next possible bar starts just after this empty block; continuing the
                // example, an empty thin block at x 4 moves the start to 5.
                rectangle.X = (float)(x + width);
                rectangle.Width = 0;
            }
                        
            previousBlock = block;
            x += width;
        }
    }

    /// <summary>
    /// Starts at the caller's x and y, and on return x has advanced by the segment's full width so
    /// consecutive segments can be drawn side by side; y is left unchanged.
    /// </summary>
    public virtual void DrawSegment(DrawingContext drawingContext, Brush brush,
        Pen pen, Segment segment, ref double x, ref double y)
    {
        var rectangle = new RectangleF((float)x, (float)y, 0, (float)_blockHeight);

        Block? lastBlock = null;
        var blocks = segment.GetAllBlocks();

        foreach (var block in blocks)
        {
            var width = block.IsWide() ? _wideBlockWidth : _thinBlockWidth;

            if (block.IsFilled())
            {
                rectangle.Width += (float)width;
            }
            else
            {
                // if previous wasn't a black draw the rectangle.
                if (lastBlock != null && lastBlock.IsFilled())
                {
                    drawingContext.DrawRectangle(brush, pen,
                        new RectangleF(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height));
                }

                rectangle.X = (float)(x + width);
                rectangle.Width = 0;
            }

            lastBlock = block;
            x += width;
        }

        // Draws a run of filled blocks that ends the segment, since no empty block followed to
        // draw it.
        if (rectangle.Width != 0)
        {
            drawingContext.DrawRectangle(brush, pen,
                        new RectangleF(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height));
        }
    }
}
