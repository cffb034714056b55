/*
 * Binds a rich-text label entity to an on-screen shape and keeps the entity's size, position and
 * font size in step as its properties change. OnLabelEntityPropertyChanged is the main path. It
 * records a reference font size, turns autofit off when wrapping is switched off, and then either
 * re-measures the shape from its text or fits the text to the shape's fixed bounds. Bounds changes
 * made through SetShapeBounds always end in AutofitTextToBounds, which acts only while the
 * entity's AutoFit flag is set. Text inside a zone container behaves differently throughout: it
 * cannot be resized by handle, its bounds come from the container, and its rotation comes from the
 * container.
 */
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes.Interfaces;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using System.Drawing;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using RectangleExtensions = PE.LabelEditor.Mobile.ExtensionMethods.RectangleExtensions;

namespace PE.LabelEditor.Mobile.Shapes;

public class RichTextShape : ShapeBase, IRichTextShape
{
    public bool DrawEmptyText { get; set; }

    public RichTextEntity UdfRichText => LabelEntity as RichTextEntity;

    public bool CanUserSetHorizontalAlign => true;

    /// <summary>
    /// Returns true as soon as any run in any paragraph has non-empty text, and whitespace counts
    /// as text. A document with no paragraphs or no runs gives false.
    /// </summary>
    public bool HasValue()
    {
        foreach (var para in Value.Paragraphs)
        {
            foreach (var richTextRun in para.Runs)
            {
                if (!string.IsNullOrEmpty(richTextRun.Text))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public RichTextDocument Value
    {
        get => UdfRichText.Value;
        set => UdfRichText.Value = value;
    }

    public object ValueAsObject
    {
        get => Value;
        // Assigning anything other than a RichTextDocument stores null as the value.
        set => Value = value as RichTextDocument;
    }

    public override ResizeHandleType ResizePattern
    {
        // Text inside a zone container shows no resize handles, and setting a pattern for it
        // throws.
        get => LabelEntity.Parent is ZoneContainerEntity ? ResizeHandleType.None : base.ResizePattern;
        set
        {
            if (LabelEntity.Parent is ZoneContainerEntity)
            {
                throw new NotSupportedException($"Can't set {ResizePattern} property on a text object object that is within a stacked text object.");
            }

            base.ResizePattern = value;
        }
    }

    public override RectangleF RotatedBoundsInInches
    {
        get
        {
            // Outside a rotated container the base bounds apply. Inside one, the text's own
            // unrotated bounds are rotated about the centre of the container's zone, so the result
            // reflects the container's angle rather than the shape's.
            ZoneContainerEntity container = UdfRichText.ParentZoneContainer;
            if (container is null || container.Rotation == 0)
            {
                return base.RotatedBoundsInInches;
            }

            PointF center = container.ZoneBounds.GetCenter();
            double angle = container.Rotation;
            RotateTransform t = new RotateTransform(angle, center.X, center.Y);

            RectangleF trRect = t.TransformBounds(UdfRichText.GetBounds());

            return trRect;
        }
    }

    public RichTextShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
    {
        CanOpenForEditing = true;
        DrawEmptyText = true;
    }

    public override void OnResizeStarted()
    {
        //Ensure we have a multiple-line paragraph mode when resizing instead of a single line.
        if(!UdfRichText.IsWrapText)
        {
            // Wrapping and autofit are switched on only when wrapping was off, so a resize never
            // turns autofit back on for text that was already wrapped.
            UdfRichText.IsWrapText = true;

            //When going to multiple line mode, we want to auto fit to the beginning size.
            UdfRichText.AutoFit = true;
        }
    }

    public override void SetShapeBounds(Rect boundsInScreenDots)
    {
        // Autofit runs only after the base bounds update, and it measures against the entity's
        // Position, Width and Height.
        base.SetShapeBounds(boundsInScreenDots);
        AutofitTextToBounds();
    }

    public override bool OnLabelEntityPropertyChanged(AppChangedPropertiesEventArgs e)
    {
        base.OnLabelEntityPropertyChanged(e);

        if (LabelEntity is not RichTextEntity richTextEntity)
        {
            return false;
        }

        // A value of zero means no reference size has been recorded yet, so it is seeded from the
        // first run of the first paragraph.
        if (richTextEntity.OriginalFontSizeForLinemodeAutosizeFont == 0)
        {
            richTextEntity.OriginalFontSizeForLinemodeAutosizeFont = richTextEntity.Value.Paragraphs[0].Runs[0].Font.Size;
        }

        if (e != null)
        {
            #region HandlePotentialAutofitFixedWidth
            // FirstOrDefault on an empty state yields a null Value, and the as casts then leave
            // the reference size unchanged.
            CompositeLabelEntityProperties props1 = e.PreviousState.FirstOrDefault().Value as CompositeLabelEntityProperties;
            CompositeLabelEntityProperties props2 = e.NewState.FirstOrDefault().Value as CompositeLabelEntityProperties;
            if (props1 != null && props2 != null)
            {
                FontProperties font1 = props1.Get(typeof(FontProperties)) as FontProperties;
                FontProperties font2 = props2.Get(typeof(FontProperties)) as FontProperties;
                if (font1 != null && font2 != null)
                {
                    //Changed
                    if (font1.FontSize != font2.FontSize && font2.FontSize.HasValue)
                    {
                        // Only an actual change to a known font size replaces the reference size
                        // that later caps autofit in fixed-size containers.
                        richTextEntity.OriginalFontSizeForLinemodeAutosizeFont = font2.FontSize.Value;
                    }
                }
            }
            #endregion
        }

        bool actionPerformed = HandleIfChangingFromBoundedToUnboundedText(richTextEntity, e);

        // Unwrapped text and text in a zone container get their size from their content, so their
        // bounds are recomputed. Wrapped free-standing text keeps its bounds and may only autofit
        // inside them.
        if ((!richTextEntity.IsWrapText || richTextEntity.ParentZoneContainer is not null))
        {
            double oldWidth = richTextEntity.Width;
            double oldHeight = richTextEntity.Height;
            if (richTextEntity.ParentZoneContainer is not null)
            {
                richTextEntity.SetRichTextBoundsForZoneContainer();

                // The view is placed directly in dots here, which bypasses SetShapeBounds, so no
                // autofit runs on this branch.
                Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this, richTextEntity.GetBoundsInDots().ToMauiRectangle());
            }
            else
            {
                MeasureAndSetShapeBounds(richTextEntity);
            }

            // On a rotated element the position is shifted by half the size change so the text
            // stays centred where it was. Each axis shifts by half its own size change.
            if (richTextEntity.Rotation != 0)
            {
                // For example, if the width grows from 2 to 3 and the height is unchanged, X moves
                // by -0.5 and Y stays where it was.
                richTextEntity.Position = new PointF(
                (float)(richTextEntity.Position.X - (richTextEntity.Width - oldWidth) / 2),
                (float)(richTextEntity.Position.Y - (richTextEntity.Height - oldHeight) / 2));
            }

            actionPerformed = true;
        }
        else
        {
            if (richTextEntity.AutoFit)
            {
                AutofitTextToBounds();
            }
        }

        return actionPerformed;
    }

    /// <summary>
    /// The height in dots of one line of the shape's text: the measured text height shared over
    /// its paragraphs.
    /// </summary>
    public double CalculateLineHeight()
    {
        IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.ShapeTypeId);
        double height = renderer.Measure(UdfRichText).Height;
        // The paragraph count is floored at one, so an empty document returns the full measured
        // height instead of dividing by zero. For example, 120 dots over 3 paragraphs gives 40.
        return height / Math.Max(1, Value.Paragraphs.Count);
    }

    /// <summary>
    /// The text is edited in place on the label, so the edit position follows the shape when it
    /// is drawn again.
    /// </summary>
    public void InvalidateRichTextEditBoxPosition()
    {
        InvalidateSelectionOutline();
    }

    public void MeasureAndSetShapeBounds(RichTextEntity richTextEntity)
    {
        IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.ShapeTypeId);
        // The renderer's bounds are converted from dots to inches and then to screen dots. Because
        // they go through SetShapeBounds, autofit runs as well.
        RectangleF entityBounds = renderer.CalculateBounds(richTextEntity).DotsToInches();
        SetShapeBounds(entityBounds.InchesToScreenDots(true).ToMauiRectangle());
    }

    private void AutofitTextToBounds()
    {
        if(UdfRichText.AutoFit)
        {
            RectangleF boundsInInches = new RectangleF(LabelEntity.Position, new SizeF((float)LabelEntity.Width, (float)LabelEntity.Height));

            try
            {
                if(this.IsPartOfStackedTextShape())
                {
                    bool fixedSize = UdfRichText.ParentZoneContainer.IsFixedSize;

                    // In a stacked text shape, the width comes from the parent stacked shape's
                    // rotated bounds, not from this entity.
                    boundsInInches.Width = this.GetParentStackedTextShape().RotatedBoundsInInches.Width;

                    //Allow the height to be a little over, so the text "fits" because the shape is overlapping.
                    if(fixedSize)
                    {
                        // For example, a height of 0.5 becomes 1.0 in a fixed-size container and
                        // 0.505 otherwise.
                        boundsInInches.Height *= 2f;
                    }
                    else
                    {
                        boundsInInches.Height *= 1.01f;
                    }

                    AutoFitResult res = AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(UdfRichText, UdfRichText.Value,
                        new SizeF(boundsInInches.Width * 96, boundsInInches.Height * 96), false, false);

                    // In a fixed-size container, autofit may shrink the first run's font but
                    // cannot raise it above the recorded reference size.
                    if(fixedSize && UdfRichText.Value.Paragraphs[0].Runs[0].Font.Size > UdfRichText.OriginalFontSizeForLinemodeAutosizeFont)
                    {
                        UdfRichText.Value.Paragraphs[0].Runs[0].Font.Size = UdfRichText.OriginalFontSizeForLinemodeAutosizeFont;
                    }
                }
                else
                {
                    AutoFitResult res = AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(UdfRichText, UdfRichText.Value,
                        new SizeF(boundsInInches.Width * 96, boundsInInches.Height * 96), false, false);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the rectangle and not rethrown, so a bounds change does
                // not fail because of autofit.
                ProxyLogger.Instance.Error(GetType(), ex, $"Error when calculating autofit text bounds for rect: {boundsInInches}.");
            }
        }
    }

    private bool HandleIfChangingFromBoundedToUnboundedText(RichTextEntity richTextEntity, AppChangedPropertiesEventArgs e)
    {
        bool actionPerformed = false;
        RichTextProperties oldProps = null;
        RichTextProperties newProps = null;

        // The method does nothing unless both the previous and the new state hold an entry for
        // this entity.
        if (richTextEntity is null || e is null || !e.NewState.ContainsKey(richTextEntity)
            || !e.PreviousState.ContainsKey(richTextEntity))
        {
            return false;
        }

        // A state entry may be a composite holding RichTextProperties or the RichTextProperties
        // themselves, and both forms are accepted. If the two states use different forms, nothing
        // is done.
        if (e.NewState[richTextEntity] is CompositeLabelEntityProperties newProps1 && e.PreviousState[richTextEntity] is CompositeLabelEntityProperties oldProps1)
        {
            oldProps = oldProps1.Get(typeof(RichTextProperties)) as RichTextProperties;
            newProps = newProps1.Get(typeof(RichTextProperties)) as RichTextProperties;
        }
        else if (e.NewState[richTextEntity] is RichTextProperties newProps2 && e.PreviousState[richTextEntity] is RichTextProperties oldProps2)
        {
            oldProps = oldProps2;
            newProps = newProps2;
        }

        if (oldProps != null && newProps != null)
        {
            // Only an explicit true to explicit false change counts, so a null in either state
            // means wrapping was not changed.
            if (oldProps.IsWrapText.HasValue && oldProps.IsWrapText.Value && newProps.IsWrapText.HasValue && !newProps.IsWrapText.Value)
            {
                //Wehn going from wrapped to unwrapped text, turn of autofit, and make sure autofit is saved as false.
                newProps.AutoFit = richTextEntity.AutoFit = false;
                actionPerformed = true;
            }
        }

        return actionPerformed;
    }
}
