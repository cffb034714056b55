/*
 * Fits a rich-text document's font to a target size, and places rich-text entities inside the
 * label zone they overlap most. The zone-aware methods first work out a target size. It comes from
 * the rotated entity bounds, or from bisecting how far a centred, rotated box can scale inside the
 * zone. They pass that size to the entity's text renderer through AutoFitTextToBounds. The
 * single-line fitter searches font sizes on a clone of the document, narrowing between the largest
 * size known to fit and the smallest known to overflow. Only the final scale and the accumulated
 * AutoSizeDelta are written back to the real document, and outcomes are reported as OR-combined
 * AutoFitResult flags.
 */
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PE.Renderers.AutoFit;

public class DefaultAutoFitEngine : AutoFitEngine
{
    /// <summary>
    /// Public entry point that discards the final scale; callers that need the scale factor use the
    /// protected overload.
    /// </summary>
    public override AutoFitResult SingleLineAutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds, bool autoFitToSingleLine = false, bool onlyAutosizeVertically = false)
    {
        return SingleLineAutoFitTextToBounds(textObject, doc, bounds, out _, autoFitToSingleLine, onlyAutosizeVertically);
    }

    /// <summary>
    /// Returns flags, and through finalFontSizeScale the ratio of the chosen size to the starting
    /// reference size (1.0 on the early exit or when nothing changed). Trial sizes go only to a
    /// clone; doc is changed after the search, and only when the chosen size differs from the
    /// reference.
    /// </summary>
    protected AutoFitResult SingleLineAutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds, out double finalFontSizeScale, bool autoFitToSingleLine = false, bool onlyAutosizeVertically = false)
    {
        finalFontSizeScale = 1.0;
        // Kept so the change made here is added to any delta left by earlier fits.
        double oldAutoDelta = doc.AutoSizeDelta;
        RichTextRun runWithMaxFontSize = GetRunWithMaxFontSize(doc);
        // The reference size is the largest run's font, or the document font when there are no
        // runs; all scales are measured against it, e.g. runs of 8 and 12 give 12, and a final
        // size of 9 means scale 0.75.
        double initialFontSizeOfAutoSizeDelta = ((runWithMaxFontSize != null) ? runWithMaxFontSize.Font.Size : doc.Font.Size);
        double currentFontSize = initialFontSizeOfAutoSizeDelta;
        // Floor for any size produced by scaling; reaching it in the shrink branch ends the
        // search.
        double minFontSize = 4.0 / 3.0;
        AutoFitResult autoFitResult = AutoFitResult.NoChange;
        // Tracks the smallest size ever applied to the clone, so the minimum-size check covers
        // every trial, not just the current one.
        double smallestFontSize = double.MaxValue;
        bool bSkipCalculations = false;
        // An empty fixed-size placeholder or pick-list entity inside a parent is left untouched
        // and reported as NoChange.
        if (textObject.IsFixedSize && textObject.Parent != null && textObject.Value.Text == string.Empty && (textObject.IsPlaceholder() || textObject.HasPickList()))
        {
            return autoFitResult;
        }

        // Trial sizes go to this clone so a failed trial never alters the caller's document.
        RichTextDocument autoFitDocument = doc.Clone();
        // Non-wrapping text may only shrink; any growth the search finds is undone after the loop.
        bool shrinkOnly = !textObject.IsWrapText;
        // Wrapping text is laid out against the target width; non-wrapping text is measured
        // without a width limit.
        double? maxLineWidth = (textObject.IsWrapText ? new double?(bounds.Width) : null);
        // Half a unit is taken off the target width so fitted text lands slightly inside it,
        // except when only the height is being fitted.
        if (bounds.Width > 0.5f && !onlyAutosizeVertically)
        {
            bounds.Width -= 0.5f;
        }

        // Keeps the wrap width in step with the reduced target, e.g. 100 becomes 99.5.
        if (maxLineWidth.HasValue && maxLineWidth.Value > bounds.Width)
        {
            maxLineWidth = bounds.Width;
        }

        // Swaps paragraph and run fonts in the clone for UdfFontLightweight copies, whose
        // OriginalSize is what ApplyFontScaleToRichTextElement scales from, so repeated scaling
        // does not compound.
        RememberOriginalFontSizes(autoFitDocument);
        // autoFitToSingleLine forces a single line even for wrapping text.
        TextWrapping textWrapping = ((!textObject.IsWrapText || autoFitToSingleLine) ? TextWrapping.NoWrap : TextWrapping.Wrap);
        TextMetrics textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
        double? maxReducedSize = null;
        double? minIncreasedSize = null;
        int iteratorCount = 0;
        double measuredHeight = textMetrics.Height;
        // Width is corrected by the expand/condense percentage, e.g. 200 measured at 80% counts as
        // 160.
        double measuredWidth = textMetrics.Width * textObject.ExpandCondensePercentage / 100.0;
        // Pre-pass for wrapping text: double the font while the text is shorter than the target
        // and its width still fits, recording the last fitting size as the lower bracket for the
        // main search.
        if (textWrapping == TextWrapping.Wrap)
        {
            // Width counts as matched when it is at most 0.5 under the target, but a height gap
            // above 1.5 still calls for growth.
            bool arePrettyMuchTheSame = TheseAreEqual(measuredWidth, bounds.Width);
            double difference = bounds.Height  - textMetrics.Height;
            if (difference > 1.5f)
            {
                arePrettyMuchTheSame = false;
            }
            bool isHeightAlreadyBigEnough = TheseAreEqual(textMetrics.Height, bounds.Height);
            if (!arePrettyMuchTheSame && !isHeightAlreadyBigEnough)
            {
                // Ends when height reaches the target or a doubled size overflows the width;
                // either way the last doubled size stays current and minIncreasedSize holds the
                // one before it.
                while (textMetrics.Height < bounds.Height)
                {
                    iteratorCount++;
                    if (measuredWidth <= bounds.Width)
                    {
                        minIncreasedSize = currentFontSize;
                    }
                    else
                    {
                        break;
                    }

                    currentFontSize *= 2.0;
                    ApplyFontSize(autoFitDocument, in currentFontSize, ref smallestFontSize);
                    textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
                    measuredHeight = textMetrics.Height;
                    measuredWidth = textMetrics.Width * textObject.ExpandCondensePercentage / 100.0;
                }
            }
        }

        // Each pass measures the clone and picks one branch by comparing width and height to the
        // target. Fitting sizes raise minIncreasedSize, overflowing ones set maxReducedSize, and
        // once both exist each new size is their midpoint, so the bracket halves. Example: 12 too
        // wide gives 6; if 6 fits the next try is 9, then 7.5 or 10.5.
        while (!bSkipCalculations)
        {
            iteratorCount++;
            double textWidth = textMetrics.Width;
            measuredHeight = textMetrics.Height;
            measuredWidth = textWidth * textObject.ExpandCondensePercentage / 100.0;
            // TheseAreEqual accepts a measurement up to 0.5 below the limit but never above it, so
            // a match means a snug fit.
            if (TheseAreEqual(measuredWidth, bounds.Width) && TheseAreEqual(measuredHeight, bounds.Height))
            {
                bSkipCalculations = true;
                continue;
            }

            // Width is matched but there is spare height. Wrapping text tries a 5% larger size
            // that may reflow onto more lines; non-wrapping text cannot gain height without
            // widening, so the search ends.
            if (TheseAreEqual(measuredWidth, bounds.Width) && measuredHeight < bounds.Height)
            {
                if (textWrapping == TextWrapping.Wrap)
                {
                    double remainingHeight = bounds.Height  - textMetrics.Height;
                    bool bTryNextBigger = false;
                    double prevFontSize = currentFontSize;
                    // Only spare height over 1.5 is worth a try; smaller gaps end the search.
                    if (remainingHeight > 1.5)
                    {
                        minIncreasedSize = currentFontSize;
                        double step = 0.05 * currentFontSize;
                        if (maxReducedSize.HasValue)
                        {
                            // With an overflow bound known, the step is capped at the midpoint,
                            // e.g. current 10 and bound 10.6 give min(10.5, 10.3) = 10.3.
                            currentFontSize = Math.Min(currentFontSize + step, 0.5 * (currentFontSize + maxReducedSize.Value));
                        }
                        else
                        {
                            currentFontSize += step;
                        }

                        ApplyFontSize(autoFitDocument, in currentFontSize, ref smallestFontSize);
                        textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
                        measuredHeight = textMetrics.Height;
                        measuredWidth = textMetrics.Width * textObject.ExpandCondensePercentage / 100.0;
                        // The trial is kept only if it still fits both ways; otherwise the
                        // previous size is restored as the result.
                        if (measuredHeight < bounds.Height && measuredWidth < bounds.Width)
                        {
                            bTryNextBigger = true;
                        }
                        else
                        {
                            currentFontSize = prevFontSize;
                        }
                    }

                    if (!bTryNextBigger)
                    {
                        bSkipCalculations = true;
                        continue;
                    }
                }
                else
                {
                    bSkipCalculations = true;
                    continue;
                }
            }
            else if (measuredWidth < bounds.Width && TheseAreEqual(measuredHeight, bounds.Height))
            {
                break;
            }
            else if (measuredWidth < bounds.Width && measuredHeight < bounds.Height)
            {
                minIncreasedSize = currentFontSize;
                if (maxReducedSize.HasValue)
                {
                    currentFontSize = 0.5 * (currentFontSize + maxReducedSize.Value);
                }
                else
                {
                    currentFontSize *= 2.0;
                }

                ApplyFontScaleWithSmallestFontSize(autoFitDocument, currentFontSize / initialFontSizeOfAutoSizeDelta, minFontSize, ref smallestFontSize);
                textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
                autoFitResult |= AutoFitResult.FontSizeIncreased;
            }
            else if (onlyAutosizeVertically && measuredWidth > bounds.Width && TheseAreEqual(measuredHeight, bounds.Height))
            {
                bSkipCalculations = true;
                continue;
            }
            else if (onlyAutosizeVertically && measuredWidth > bounds.Width && measuredHeight < bounds.Height)
            {
                minIncreasedSize = currentFontSize;
                if (maxReducedSize.HasValue)
                {
                    currentFontSize = 0.5 * (currentFontSize + maxReducedSize.Value);
                }
                else
                {
                    currentFontSize *= 2.0;
                }

                ApplyFontSize(autoFitDocument, in currentFontSize, ref smallestFontSize);
                textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
                autoFitResult |= AutoFitResult.FontSizeIncreased;
            }
            else
            {
                // The remaining cases overflow in a dimension that matters, so the size is
                // bisected down toward the largest known fitting size, or halved if none exists.
                // Once the smallest applied size is at or under minFontSize, the search stops with
                // the size from before this step, e.g. 2.0 halved to 1.0 is under 4/3, so 2.0 is
                // kept.
                double previousFontSize = currentFontSize;
                maxReducedSize = currentFontSize;
                if (minIncreasedSize.HasValue)
                {
                    currentFontSize = 0.5 * (minIncreasedSize.Value + currentFontSize);
                }
                else
                {
                    currentFontSize *= 0.5;
                }

                ApplyFontSize(autoFitDocument, in currentFontSize, ref smallestFontSize);
                textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
                autoFitResult |= AutoFitResult.FontSizeReduced;
                if (smallestFontSize <= minFontSize)
                {
                    autoFitResult |= AutoFitResult.MinimumFontSizeReached;
                    currentFontSize = previousFontSize;
                    bSkipCalculations = true;
                    continue;
                }
            }

            // The bracket has closed to under 0.01. If the measurement taken at the start of this
            // pass still overflows, the lower bound drops by 0.75 to reopen the search below (only
            // while the size is above 0.75); if it fits, the search ends.
            if (!bSkipCalculations && minIncreasedSize.HasValue && maxReducedSize.HasValue && Math.Abs(minIncreasedSize.Value - maxReducedSize.Value) < 0.01)
            {
                if (measuredWidth > bounds.Width || measuredHeight > bounds.Height)
                {
                    if (currentFontSize > 0.75)
                    {
                        if (minIncreasedSize.HasValue)
                        {
                            maxReducedSize = currentFontSize;
                            minIncreasedSize -= (double?)0.75f;
                            currentFontSize = 0.5 * (minIncreasedSize.Value + currentFontSize);
                            ApplyFontSize(autoFitDocument, in currentFontSize, ref smallestFontSize);
                            textMetrics = CommonTextHelper.CalculateTextMetrics(null, autoFitDocument, textWrapping, maxLineWidth);
                            autoFitResult |= AutoFitResult.FontSizeReduced;
                        }
                    }
                }
                else
                {
                    bSkipCalculations = true;
                }

                continue;
            }

            // Hard floor on the trial size; once below it the search ends whatever the fit.
            if (currentFontSize < 0.19999999999999998)
            {
                bSkipCalculations = true;
                continue;
            }
        }

        // Non-wrapping text keeps its starting size instead of growing, and every flag collected
        // during the search is dropped.
        if (shrinkOnly && currentFontSize > initialFontSizeOfAutoSizeDelta)
        {
            currentFontSize = initialFontSizeOfAutoSizeDelta;
            autoFitResult = AutoFitResult.NoChange;
        }

        // The chosen size is written back as a scale: the document font is multiplied, and each
        // run is rescaled from its base size with the minFontSize floor. AutoSizeDelta accumulates
        // the size change, e.g. old delta 1, reference 12 and result 9 give -2.
        if (currentFontSize != initialFontSizeOfAutoSizeDelta)
        {
            double finalScale = currentFontSize / initialFontSizeOfAutoSizeDelta;
            doc.Font.Size *= finalScale;
            ApplyFontScale(doc, finalScale, minFontSize);
            double newAutoDelta = oldAutoDelta + (currentFontSize - initialFontSizeOfAutoSizeDelta);
            // Rounding noise under 0.001 is snapped to zero so the OriginalFontSizeReached check
            // can match exactly.
            if (Math.Abs(newAutoDelta) < 0.001)
            {
                newAutoDelta = 0.0;
            }

            doc.AutoSizeDelta = newAutoDelta;
        }

        // Also set when nothing changed and no earlier delta exists.
        if (doc.AutoSizeDelta == 0.0)
        {
            autoFitResult |= AutoFitResult.OriginalFontSizeReached;
        }

        // Equals 1.0 when shrinkOnly reset the size.
        finalFontSizeScale = currentFontSize / initialFontSizeOfAutoSizeDelta;
        return autoFitResult;
    }

    /// <summary>
    /// Gives the document, every paragraph and every run one size, flattening mixed run sizes in
    /// the clone, and lowers smallestFontSize when needed.
    /// </summary>
    private static void ApplyFontSize(RichTextDocument richTextDocument, in double fontSize, ref double smallestFontSize)
    {
        richTextDocument.Font.Size = fontSize;
        foreach (RichTextParagraph paragraph in richTextDocument.Paragraphs)
        {
            paragraph.Font.Size = fontSize;
            foreach (RichTextRun run in paragraph.Runs)
            {
                run.Font.Size = fontSize;
            }
        }

        smallestFontSize = Math.Min(smallestFontSize, fontSize);
    }

    /// <summary>
    /// Same as the public single-line call with both flags false, so wrapping follows the entity's
    /// own setting.
    /// </summary>
    public override AutoFitResult MultiLineAutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds)
    {
        return SingleLineAutoFitTextToBounds(textObject, doc, bounds, autoFitToSingleLine: false, onlyAutosizeVertically: false);
    }

    /// <summary>
    /// Finds the area the entity may occupy: its own bounds for a fixed-size entity without a
    /// parent, otherwise the printable zone it overlaps most. It fits the text through the
    /// renderer, then moves the entity back inside that area if fitting pushed it out. With no
    /// qualifying zone nothing is fitted and NoChange is returned.
    /// </summary>
    public override AutoFitResult AutoSizeRichTextEntity(Region region, EntityBase labelObject, int labelNumber, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache)
    {
        if (!(labelObject is RichTextEntity))
        {
            throw new InvalidOperationException("labelObject is not a RichText entity");
        }

        AutoFitResult result = AutoFitResult.NoChange;
        // The renderer is looked up by type id and must implement ITextRenderer.
        ITextRenderer renderer = RendererFactory.GetRenderer(labelObject.TypeId) as ITextRenderer;
        RectangleF unRotatedBounds = renderer.CalculateBounds(labelObject);
        RichTextEntity richTextEntity = (RichTextEntity)labelObject;
        SizeF measuredSize = renderer.MeasureWithMargins(labelObject, richTextEntity.IsTemplate && richTextEntity.TrimVerticalMargins);
        double zoneRotation = 0.0;
        // Inside a zone container, bounds are rotated by the zone's rotation about its centre,
        // with the zone's bounds converted from inches to dots.
        Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelObject);
        if (zoneId.HasValue)
        {
            ZoneContainerEntity containerEntity = region.GetZoneContainer(zoneId.Value, labelNumber);
            RectangleF zoneBounds = containerEntity.ZoneBounds.InchesToDots();
            double centerX = zoneBounds.X + zoneBounds.Width / 2.0;
            double centerY = zoneBounds.Y + zoneBounds.Height / 2.0;
            zoneRotation = containerEntity.Rotation;
            RotateTransform rotation = new RotateTransform(zoneRotation, centerX, centerY);
            unRotatedBounds = rotation.TransformBounds(unRotatedBounds);
        }

        RectangleF allotedZoneBounds = RectangleF.Empty;
        SizeF autosizeToFitBounds = SizeF.Empty;
        if (labelObject is RichTextEntity entity && entity.IsFixedSize && entity.Parent == null)
        {
            allotedZoneBounds = unRotatedBounds;
            autosizeToFitBounds = renderer.CalculateBounds(entity).Size;
        }
        else
        {
            // A zone must overlap by at least 0.1 in height; any width counts.
            ZoneItem largestZone = GetZoneWithLargestIntersection(zones, unRotatedBounds, new SizeF(0f, 0.1f));
            if (largestZone != null)
            {
                allotedZoneBounds = largestZone.BoundsRect;
                // Zone and entity rotations are combined and wrapped into 0–360, e.g. 90 + 300 =
                // 390 becomes 30; 360 itself is kept.
                double combinedRotation = zoneRotation + labelObject.Rotation;
                while (combinedRotation > 360.0)
                {
                    combinedRotation -= 360.0;
                }

                while (combinedRotation < 0.0)
                {
                    combinedRotation += 360.0;
                }

                // The measured size is centred in a zone-sized frame whose origin is the zone's
                // top-left, so only the size of the result matters.
                RectangleF currentPosition = new RectangleF(allotedZoneBounds.Width / 2f - measuredSize.Width / 2f, allotedZoneBounds.Height / 2f - measuredSize.Height / 2f, measuredSize.Width, measuredSize.Height);
                // Scales that centred box about its own centre until its rotated outline fits the
                // zone's size; the unrotated scaled size becomes the fitting target.
                autosizeToFitBounds = ScaleRotatedBounds(currentPosition, new RotateTransform(combinedRotation, currentPosition.Left + currentPosition.Width / 2f, currentPosition.Top + currentPosition.Height / 2f), allotedZoneBounds.Size.CreateFromSize()).Size;
            }
        }

        if (allotedZoneBounds != RectangleF.Empty)
        {
            // Fitting may change the entity's size, so bounds are recomputed before the
            // containment check.
            result |= renderer.AutoFitTextToBounds(labelObject, autosizeToFitBounds, cache);
            unRotatedBounds = renderer.CalculateBounds(labelObject);
            // Overflow on the right or bottom is removed first. If that shift would cross the left
            // or top edge, the entity is aligned to that edge instead, so an oversized entity
            // overflows only right or bottom. Example: in zone 0–100, entity 90–120 moves by -20
            // and entity -10–120 moves by +10.
            if (!allotedZoneBounds.Contains(unRotatedBounds))
            {
                double xAdjustment = 0.0;
                double yAdjustment = 0.0;
                if (unRotatedBounds.Right > allotedZoneBounds.Right)
                {
                    xAdjustment = allotedZoneBounds.Right - unRotatedBounds.Right;
                }

                if (unRotatedBounds.Bottom > allotedZoneBounds.Bottom)
                {
                    yAdjustment = allotedZoneBounds.Bottom - unRotatedBounds.Bottom;
                }

                if (unRotatedBounds.Left + xAdjustment < allotedZoneBounds.Left)
                {
                    xAdjustment = allotedZoneBounds.Left - unRotatedBounds.Left;
                }

                if (unRotatedBounds.Top + yAdjustment < allotedZoneBounds.Top)
                {
                    yAdjustment = allotedZoneBounds.Top - unRotatedBounds.Top;
                }

                // Offsets are in dots and converted to inches before moving Position; each axis
                // moved sets its own flag.
                PointF pos = labelObject.Position;
                if (xAdjustment != 0.0)
                {
                    xAdjustment = xAdjustment.DotsToInches();
                    pos = pos.Offset(xAdjustment, 0.0);
                    result |= AutoFitResult.ChangedLocationX;
                }

                if (yAdjustment != 0.0)
                {
                    yAdjustment = yAdjustment.DotsToInches();
                    pos = pos.Offset(0.0, yAdjustment);
                    result |= AutoFitResult.ChangedLocationY;
                }

                labelObject.Position = pos;
            }
        }

        return result;
    }

    /// <summary>
    /// Fits text to the entity's own size in dots, capped by its zone-rotated bounds, without
    /// searching zones or moving the entity.
    /// </summary>
    public override AutoFitResult AutoSizeFixedRichTextEntity(Region region, EntityBase labelObject, int labelNumber, IDictionary<string, IList<AutoFitData>> cache)
    {
        if (!(labelObject is RichTextEntity))
        {
            throw new InvalidOperationException("labelObject is not a RichText entity");
        }

        AutoFitResult result = AutoFitResult.NoChange;
        ITextRenderer renderer = RendererFactory.GetRenderer(labelObject.TypeId) as ITextRenderer;
        RectangleF unRotatedBounds = renderer.CalculateBounds(labelObject);
        double zoneRotation = 0.0;
        Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelObject);
        if (zoneId.HasValue)
        {
            ZoneContainerEntity containerEntity = region.GetZoneContainer(zoneId.Value, labelNumber);
            RectangleF zoneBounds = containerEntity.ZoneBounds.InchesToDots();
            double centerX = zoneBounds.X + zoneBounds.Width / 2.0;
            double centerY = zoneBounds.Y + zoneBounds.Height / 2.0;
            zoneRotation = containerEntity.Rotation;
            RotateTransform rotation = new RotateTransform(zoneRotation, centerX, centerY);
            unRotatedBounds = rotation.TransformBounds(unRotatedBounds);
        }

        double autosizeToFitWidth = labelObject.Width.InchesToDots();
        double autosizeToFitHeight = labelObject.Height.InchesToDots();
        // At exactly 90 or 270 degrees, of the entity or the zone, the bounds' width and height
        // swap roles before capping; other angles compare directly.
        if (labelObject.Rotation == 90.0 || labelObject.Rotation == 270.0 || zoneRotation == 90.0 || zoneRotation == 270.0)
        {
            autosizeToFitWidth = Math.Min(autosizeToFitWidth, unRotatedBounds.Height);
            autosizeToFitHeight = Math.Min(autosizeToFitHeight, unRotatedBounds.Width);
        }
        else
        {
            autosizeToFitWidth = Math.Min(autosizeToFitWidth, unRotatedBounds.Width);
            autosizeToFitHeight = Math.Min(autosizeToFitHeight, unRotatedBounds.Height);
        }

        result |= renderer.AutoFitTextToBounds(labelObject, new SizeF((float)autosizeToFitWidth, (float)autosizeToFitHeight), cache);
        return result;
    }

    /// <summary>
    /// Bisects a scale factor between 0 and 1, applied about the rotation centre, keeping the
    /// largest scale whose rotated box lies inside bounds. Returns the scaled but unrotated box, or
    /// RectangleF.Empty if no scale fitted.
    /// </summary>
    private static RectangleF ScaleRotatedBounds(RectangleF boundsToFit, RotateTransform rotation, RectangleF bounds)
    {
        double upperBound = 1.0;
        double lowerBound = 0.0;
        int numberOfPasses = 1000;
        RectangleF bestSizeFound = RectangleF.Empty;
        double size = upperBound;
        // Full size is tried first; if it fits, the next check sees an empty interval and returns
        // it at once. Otherwise halving reaches the 0.001 tolerance after about ten passes, well
        // before the 1000-pass cap.
        do
        {
            RectangleF testRect = new ScaleTransform(size, size, rotation.CenterX, rotation.CenterY).TransformBounds(boundsToFit);
            if (bounds.Contains(rotation.TransformBounds(testRect)))
            {
                if (upperBound - lowerBound < 0.001)
                {
                    return testRect;
                }

                lowerBound = size;
                bestSizeFound = testRect;
            }
            else
            {
                upperBound = size;
            }

            if (upperBound - lowerBound < 0.001)
            {
                return bestSizeFound;
            }

            size = lowerBound + (upperBound - lowerBound) / 2.0;
        }
        while (numberOfPasses-- > 0);

        return RectangleF.Empty;
    }

    /// <summary>
    /// Returns the printable zone with the largest overlap area with entityRect, ignoring overlaps
    /// narrower or shorter than minIntersection. The first of equal areas wins, and null is
    /// returned when no zone qualifies.
    /// </summary>
    private static ZoneItem GetZoneWithLargestIntersection(IList<ZoneItem> zones, RectangleF entityRect, SizeF minIntersection)
    {
        double lastSize = 0.0;
        ZoneItem z = null;
        foreach (ZoneItem zone in zones)
        {
            if (zone.Type != ZoneType.Printable)
            {
                continue;
            }

            RectangleF zoneRect = zone.BoundsRect;
            // Intersect works on the local copy, leaving the zone's bounds as they are.
            zoneRect.Intersect(entityRect);
            if (zoneRect.IsEmpty || (zoneRect.Width < minIntersection.Width) || zoneRect.Height < minIntersection.Height)
            {
                continue;
            }

            double intersectionSize = zoneRect.Width * zoneRect.Height;
            if (intersectionSize > lastSize)
            {
                z = zone;
                lastSize = intersectionSize;
            }
        }

        return z;
    }

    /// <summary>
    /// Null run fonts are skipped, and the document-level font is left as it is.
    /// </summary>
    private static void RememberOriginalFontSizes(RichTextDocument doc)
    {
        foreach (RichTextParagraph para in doc.Paragraphs)
        {
            para.Font = UdfFontLightweight.CreateFromUdfFont(para.Font);
            foreach (RichTextRun run in para.Runs)
            {
                if (run.Font == null)
                {
                    continue;
                }

                run.Font = UdfFontLightweight.CreateFromUdfFont(run.Font);
            }
        }
    }

    /// <summary>
    /// Scales every run from its base size with the minFontSize floor; a paragraph's own font is
    /// scaled only when it has no runs.
    /// </summary>
    private static void ApplyFontScale(RichTextDocument doc, double scale, double minFontSize, bool applyToFinalDocument = false, bool verticalTextAlignment = false)
    {
        foreach (RichTextParagraph para in doc.Paragraphs)
        {
            foreach (RichTextRun run in para.Runs)
            {
                ApplyFontScaleToRichTextElement(run, scale, minFontSize);
            }

            if (para.Runs.Count == 0)
            {
                ApplyFontScaleToRichTextElement(para, scale, minFontSize);
            }
        }
    }

    /// <summary>
    /// True when the measurement is at most 0.5 below the limit; rounding to ten decimals absorbs
    /// floating-point noise. With limit 100, 99.6 matches, while 99.4 and 100.1 do not.
    /// </summary>
    private bool TheseAreEqual(double measurement, double measurementLimit)
    {
        double difference = Math.Round(measurementLimit - measurement, 10);
        if (difference >= 0.0 && difference <= 0.5)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same as ApplyFontScale, but lowers smallestFontSize with each run's new size; run-less
    /// paragraphs do not count toward it.
    /// </summary>
    private static void ApplyFontScaleWithSmallestFontSize(RichTextDocument doc, double scale, double minFontSize, ref double smallestFontSize)
    {
        foreach (RichTextParagraph para in doc.Paragraphs)
        {
            foreach (RichTextRun run in para.Runs)
            {
                var newFontSize = ApplyFontScaleToRichTextElement(run, scale, minFontSize);
                smallestFontSize = Math.Min(smallestFontSize, newFontSize);
            }

            if (para.Runs.Count == 0)
            {
                ApplyFontScaleToRichTextElement(para, scale, minFontSize);
            }
        }
    }

    /// <summary>
    /// Returns the first run with the strictly largest size, or null when no paragraph has runs.
    /// </summary>
    private static RichTextRun GetRunWithMaxFontSize(RichTextDocument doc)
    {
        RichTextRun runWithMaxFontSize = null;
        foreach (RichTextParagraph para in doc.Paragraphs)
        {
            foreach (RichTextRun run in para.Runs)
            {
                if (runWithMaxFontSize == null || run.Font.Size > runWithMaxFontSize.Font.Size)
                {
                    runWithMaxFontSize = run;
                }
            }
        }

        return runWithMaxFontSize;
    }

    /// <summary>
    /// The base size is OriginalSize for a UdfFontLightweight, else the current size; the scaled
    /// result is floored at minFontSize, e.g. 10 × 0.1 = 1.0 becomes 4/3.
    /// </summary>
    private static double ApplyFontScaleToRichTextElement(RichTextElement text, double scale, double minFontSize)
    {
        double actualFontSize = ((!(text.Font is UdfFontLightweight)) ? text.Font.Size : (text.Font as UdfFontLightweight).OriginalSize);
        actualFontSize = Math.Max(minFontSize, actualFontSize * scale);
        text.Font.Size = actualFontSize;
        return actualFontSize;
    }
}
