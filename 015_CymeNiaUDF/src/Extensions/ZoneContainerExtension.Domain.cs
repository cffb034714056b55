/*
 * Keeps a zone container's stack of rich text lines fitted to the container's rotated height,
 * positions those lines vertically, and repeats a block of original lines down the container in
 * wiremark mode. The order of LabelEntities is what counts: most mutating methods end with
 * RenumberLines so each entity's LineNumber equals its list index, and many then call
 * ArrangeTextItems to recompute Y positions from that order. Wiremark state lives in IsWiremarked
 * and LineNumberOfLastOriginalText; StartWireMark sets both and clones the block, while
 * StopWireMark blanks the copies and refits through AddRemoveLinesToStackedText. That method sends
 * centered containers to one private variant and top or bottom containers to another, and both
 * call StartWireMark again when the container is still wiremarked. Many helpers cast every label
 * entity to RichTextEntity and call First or Last, so they expect a non-empty collection of text
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PE.UDF;
using PE.UDF.Enumerations;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF.Extensions
{
    /// <summary>
    /// All members are static extension methods; heights and widths come from RotatedBoundsInInches
    /// and are in inches, except where RotatedBoundsInDots converts them.
    /// </summary>
    public static class ZoneContainerExtension
    {
        /// <summary>
        /// Arranges the text items.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void ArrangeTextItems(this ZoneContainerEntity zoneContainerEntity)
        {
            // The bounds are measured after rotation, so a rotated container stacks its lines
            // along its rotated height rather than its stored one.
            RectangleF containerBounds = zoneContainerEntity.RotatedBoundsInInches();
            // Sum of every line's height; only the Center and Bottom cases use it, to offset the
            // whole block inside the container.
            var totalLineBounds = GetTotalLineBounds(zoneContainerEntity);
            var containerHeight = containerBounds.Height;

            double firstLinePosition = 0;
            int tempIndex = 0;

            // Worked example with container Y = 1.0, height 2.0 and lines totalling 1.2: Top
            // starts at 1.0, Center at 1.0 - 0.6 + 1.0 = 1.4, Bottom at 2.0 - 1.2 + 1.0 = 1.8. An
            // alignment outside these three cases leaves the start at 0.
            switch (zoneContainerEntity.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    firstLinePosition = containerBounds.Y;
                    break;
                case VerticalAlignment.Center:
                    firstLinePosition = (containerHeight / 2) - (totalLineBounds / 2) + containerBounds.Y;
                    break;
                case VerticalAlignment.Bottom:
                    firstLinePosition = containerHeight - totalLineBounds + containerBounds.Y;
                    break;
            }

            // Each line keeps its X and takes the running Y, then the cursor moves down by that
            // line's own height, so lines of mixed heights stack with no gap; from a start of 1.4,
            // heights 0.2 and 0.3 give Y values 1.4 and 1.6.
            for (int i = 0; i < zoneContainerEntity.LabelEntities.Count; i++)
            {
                zoneContainerEntity.LabelEntities[i].Position = new PointF(
                    zoneContainerEntity.LabelEntities[i].Position.X, (float)firstLinePosition);
                firstLinePosition += zoneContainerEntity.LabelEntities[tempIndex].GetBounds().Height;
                tempIndex++;
            }
        }

        /// <summary>
        /// Renumbers the lines.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void RenumberLines(this ZoneContainerEntity zoneContainerEntity)
        {
            // Sets each LineNumber to the entity's list index. The hard cast throws
            // InvalidCastException if a non-RichTextEntity is present. Other methods here index
            // LabelEntities by LineNumber, so this must run after any insert, removal or reorder
            // before those methods are used.
            var i = 0;
            foreach (var entity in zoneContainerEntity.LabelEntities)
            {
                var rte = (RichTextEntity)entity;
                rte.LineNumber = i;
                i++;
            }
        }

        /// <summary>
        /// Adds or removes lines so that the stacked text fills the container.
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <param name="useAllLines"></param>
        /// <param name="addOrRemoveLinesDueToRotation"></param>
        /// <param name="alwaysHaveLinesTopToBottom"></param>
        public static bool AddRemoveLinesToStackedText(this ZoneContainerEntity zoneContainerEntity,
            bool useAllLines = true, bool addOrRemoveLinesDueToRotation = false, bool alwaysHaveLinesTopToBottom = false)
        {
            // A wiremarked container keeps its repeated layout unless the caller passes the
            // rotation flag; false tells the caller nothing changed.
            if (zoneContainerEntity.IsWiremarked && !addOrRemoveLinesDueToRotation) return false; //False = wasn't changed

            // Centered containers grow and shrink symmetrically; every other alignment goes to the
            // top/bottom variant, which itself rejects Center.
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
                return AddRemoveLinesToStackedTextVerticallyAlignedCentered(zoneContainerEntity, useAllLines);
            return AddRemoveLinesToStackedTextVerticallyAlignedTopBottom(zoneContainerEntity, alwaysHaveLinesTopToBottom);
        }

        /// <summary>
        /// Removes the empty duplicate lines.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void RemoveEmptyDuplicateLines(this ZoneContainerEntity zoneContainerEntity)
        {
            // HashSet.Add returns false for a number it has already seen, so the query yields
            // every entity after the first with the same LineNumber, never the first occurrence;
            // ToList finishes the query before any removal touches the collection.
            var hash = new HashSet<int>();
            var removedEntities = zoneContainerEntity.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();

            for (var i = 0; i < removedEntities.Count; i++)
            {
                var rte = removedEntities.ElementAt(i) as RichTextEntity;
                // Only empty duplicates are removed; a duplicate that still holds text stays, so
                // ContainsDuplicateLines can still return true afterwards.
                if(rte != null && rte.Value.IsEmpty)
                {
                    zoneContainerEntity.LabelEntities.Remove(removedEntities.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// Containses the duplicate lines.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static bool ContainsDuplicateLines(this ZoneContainerEntity zoneContainerEntity)
        {
            // Same first-seen test as RemoveEmptyDuplicateLines: line numbers 0, 1, 1 give true,
            // distinct numbers or an empty container give false.
            var hash = new HashSet<int>();
            var removedEntities = zoneContainerEntity.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();

            if (removedEntities.Any()) return true;
            return false;
        }

        /// <summary>
        /// Adds the height of the lines when vertical alignment changed.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void AddLinesWhenVerticalAlignmentChanged(this ZoneContainerEntity zoneContainerEntity)
        {
            // Only top and bottom alignment are padded here; centered containers get their lines
            // from the centered add/remove path.
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center) return;

            var containerBounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalLineBounds = GetTotalLineBounds(zoneContainerEntity);
            var containerHeight = containerBounds.Height;
            // New lines take the height of the last line; Last throws when the container has no
            // lines.
            var lineHeight = zoneContainerEntity.LabelEntities.Last().Height;

            for (var currentY = totalLineBounds; 
                currentY < containerHeight - lineHeight; currentY += lineHeight)
            {
                // Cloning the last line carries its formatting; clearing the text and issuing a
                // new Guid makes the clone a distinct blank entity.
                var richTextEntity = zoneContainerEntity.LabelEntities.Last().Clone() as RichTextEntity;
                richTextEntity.Value.Text = string.Empty;
                richTextEntity.ID = Guid.NewGuid();
                richTextEntity.Position = new PointF(richTextEntity.Position.X, (float)currentY);
                zoneContainerEntity.AppendEntityToEnd(richTextEntity);
            }
            // Appended lines get their LineNumber from their new index.
            RenumberLines(zoneContainerEntity);
        }

        /// <summary>
        /// Adds the line if fits.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static bool AddLineIfFits(this ZoneContainerEntity zoneContainerEntity)
        {
            // Adds at most one blank line, and only when it fits; the comparison is inclusive, so
            // height 1.0 with a 0.8 stack and a 0.2 line still adds one.
            var linesWereAdded = false;
            var containerBounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalLineBounds = GetTotalLineBounds(zoneContainerEntity);
            var containerHeight = containerBounds.Height;
            var lineHeight = zoneContainerEntity.LabelEntities.Last().Height;
            if(totalLineBounds + lineHeight <= containerHeight)
            {
                var richTextEntity = zoneContainerEntity.LabelEntities.Last().Clone() as RichTextEntity;
                richTextEntity.Value.Text = string.Empty;
                richTextEntity.ID = Guid.NewGuid();
                // Added straight to the collection with the cloned position; its LineNumber is
                // fixed by the renumber below, and callers reposition it.
                zoneContainerEntity.LabelEntities.Add(richTextEntity);

                linesWereAdded = true;
                RenumberLines(zoneContainerEntity);
            }

            return linesWereAdded;
        }

        /// <summary>
        /// Builds a blank line for this container from a template line: reparented to this
        /// container and its region, wrapping, not resizable, with property collections cleared and
        /// text emptied. Its width depends on whether the container is wiremarked.
        /// </summary>
        public static RichTextEntity CloneTextLine(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            if (richTextEntity == null) throw new ArgumentNullException("richTextEntity");

            var richTextEntityClone = (RichTextEntity)richTextEntity.Clone();
            richTextEntityClone.Parent = zoneContainerEntity;
            richTextEntityClone.ParentRegion = zoneContainerEntity.ParentRegion;
            richTextEntityClone.IsWrapText = true;
            richTextEntityClone.CanResize = false;
            if (richTextEntityClone.IsPlaceholderOrHasPickList()) //We need to clear out the extra template related properties if this text is being resurrected from wire mark
            {
                // The hint text is replaced with an empty document rather than null, unlike
                // ClearOutTemplateRelatedPropertiesFromRichTextEntity, which sets it to null.
                richTextEntityClone.HintText = new RichTextDocument();
            }
            // Runs after the hint text reset and drops the clone's dynamic properties, including
            // any placeholder or pick list flags just tested.
            richTextEntityClone.ClearAllPropertyCollections();
            richTextEntityClone.Value.Text = string.Empty;

            // Outside wiremark mode the clone always takes exactly the container width and loses
            // its data scheme link.
            if (!zoneContainerEntity.IsWiremarked)
            {
                richTextEntityClone.DataSchemeId = Guid.Empty; //The datascheme id should be removed for any lines that have been added for vertical alignment
                richTextEntityClone.Width = zoneContainerEntity.RotatedBoundsInInches().Width;
            }
            else
            {
                // In wiremark mode a wider clone keeps its width; only a narrower one is widened
                // to the container, so wrapped text is not squeezed.
                if (richTextEntityClone.Width < zoneContainerEntity.RotatedBoundsInInches().Width) 
                    richTextEntityClone.Width = zoneContainerEntity.RotatedBoundsInInches().Width; //We only want to make it bigger if it has to be; especially for texts with wrapped text
            }

            // Rendered width is set to the container width in both branches; StartWireMark then
            // overwrites width and rendered width with the original line's values.
            richTextEntityClone.RenderedWidthInLinemode = zoneContainerEntity.RotatedBoundsInInches().Width;

            return richTextEntityClone;
        }

        /// <summary>
        /// Removes the line.
        /// </summary>
        /// <param name="lineIndex">Index of the line.</param>
        public static bool RemoveLine(this ZoneContainerEntity zoneContainerEntity, int lineIndex)
        {
            // The returned flag only reports whether more than one line existed; lineIndex itself
            // is passed to RemoveAt unchecked.
            var indexIsValid = true;

            // The last remaining line is never removed, so a container always keeps at least one
            // line here.
            if (zoneContainerEntity.LabelEntities.Count > 1)
            {
                zoneContainerEntity.LabelEntities.RemoveAt(lineIndex);
                RenumberLines(zoneContainerEntity);

                // Renumbering first keeps LineNumber equal to index before the lines are restacked
                // from the top.
                ArrangeTextItems(zoneContainerEntity);
            }
            else
                indexIsValid = false;

            return indexIsValid;
        }

        /// <summary>
        /// Gets the wiremarked linked entities.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="richTextEntity">The rich text entity.</param>
        /// <returns></returns>
        public static List<RichTextEntity> GetWiremarkedLinkedEntities(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            var linkedEntities = new List<RichTextEntity>();
            var lineNumber = richTextEntity.LineNumber;
            var totalReps = 0;
            var lastOriginalLineNumber = zoneContainerEntity.LineNumberOfLastOriginalText + 1;
            // Not wiremarked means there are no copies, so the empty list is returned.
            if (!zoneContainerEntity.IsWiremarked) return linkedEntities;

            // Integer division counts only complete blocks; the loop runs one fewer time because
            // the first block holds the originals.
            totalReps = zoneContainerEntity.LabelEntities.Count / lastOriginalLineNumber;

            for (var curRep = 0; curRep < totalReps - 1; curRep++)
            {
                var index = ((curRep + 1) * lastOriginalLineNumber) + lineNumber;
                // Indices outside the collection are skipped rather than thrown on.
                if (index > 0 && index < zoneContainerEntity.LabelEntities.Count)
                    linkedEntities.Add(zoneContainerEntity.LabelEntities[index] as RichTextEntity);
            }

            return linkedEntities;
        }

        /// <summary>
        /// Gets the parent wiremarked entity.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="richTextEntity">The rich text entity.</param>
        /// <returns></returns>
        public static RichTextEntity GetParentWiremarkedEntity(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            // Returns null for a container that is not wiremarked.
            RichTextEntity parentRichTextEntity = null;
            if (!zoneContainerEntity.IsWiremarked) return parentRichTextEntity;

            var lineNumber = richTextEntity.LineNumber;
            var lastOriginalLineNumber = zoneContainerEntity.LineNumberOfLastOriginalText + 1;

            var parentLineNumber = lineNumber % lastOriginalLineNumber;

            parentRichTextEntity = zoneContainerEntity.LabelEntities[parentLineNumber] as RichTextEntity;

            return parentRichTextEntity;
        }

        /// <summary>
        /// Updates the wiremark linked entities text.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="richTextEntity">The rich text entity.</param>
        public static void UpdateWiremarkLinkedEntitiesText(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            // Copies the edited line onto each of its copies in later blocks, then renumbers and
            // restacks so the copies take their new heights.
            var wiremarkedEntities = GetWiremarkedLinkedEntities(zoneContainerEntity, richTextEntity);

            foreach (var entity in wiremarkedEntities)
            {
                richTextEntity.DuplicateFullTextLine(entity);
                // When the source is a placeholder or has a pick list, the copies lose those
                // template markers so only the original stays a template field.
                if (richTextEntity.IsPlaceholderOrHasPickList()) //We need to clear out the extra template related properties if this text is being resurrected from wire mark
                {
                    ClearOutTemplateRelatedPropertiesFromRichTextEntity(entity);
                }
            }
            RenumberLines(zoneContainerEntity);
            ArrangeTextItems(zoneContainerEntity);
        }

        /// <summary>
        /// Gets the set of wire marked line numbers.
        /// </summary>
        /// <param name="containerEntity"></param>
        /// <param name="lineNumber"></param>
        public static List<int> GetTheSetOfWireMarkedLineNumbers(this ZoneContainerEntity containerEntity, int lineNumber)
        {
            // Returns every index at the same offset within its block as lineNumber, including the
            // original and any partial trailing block. Example: block size 3, lineNumber 7 and 8
            // lines give 1, 4 and 7. The list is empty when the container is not wiremarked.
            var wiremarkedLines = new List<int>();
            if (containerEntity.IsWiremarked)
            {
                var linesPerRep = containerEntity.LineNumberOfLastOriginalText + 1;
                var parentLineNumber = lineNumber % linesPerRep;

                for(int i = 0; i < containerEntity.LabelEntities.Count; i++)
                {
                    if(i % linesPerRep == parentLineNumber)
                    {
                        wiremarkedLines.Add(i);
                    }
                }
            }
            return wiremarkedLines;
        }
        
        /// <summary>
        /// Starts the wire mark.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void StartWireMark(this ZoneContainerEntity zoneContainerEntity)
        {
            // Rotated bounds are read first; the height later decides how many times the block
            // repeats.
            var containerBounds = zoneContainerEntity.RotatedBoundsInInches();

            var firstLineWithText = GetFirstUsedLine(zoneContainerEntity);
            var lastLineWithText = GetLastUsedLine(zoneContainerEntity);
            var totalNumberOfOriginalLines = lastLineWithText - firstLineWithText + 1;

            // Moving the used span to indices 0 onward lets the loops below treat the first
            // totalNumberOfOriginalLines entries as the originals.
            MoveUsedLinesToTop(zoneContainerEntity);

            // Block size and wiremark flag are stored before the block height is measured and the
            // copies are made.
            zoneContainerEntity.LineNumberOfLastOriginalText = totalNumberOfOriginalLines - 1;
            zoneContainerEntity.IsWiremarked = true;

            // Truncating division: container 2.0 and block 0.6 give 3 repetitions, so 2 copies are
            // appended; a block taller than the container gives 0 and no copies.
            var totalRepititions = (int)(containerBounds.Height / GetTotalUsedLineBounds(zoneContainerEntity));

            // Walks from the end so removals do not shift the indices still to visit; afterwards
            // only the original block remains.
            for (var i = zoneContainerEntity.LabelEntities.Count - 1; i >= totalNumberOfOriginalLines; i--)
            {
                zoneContainerEntity.LabelEntities.Remove(zoneContainerEntity.LabelEntities[i]);
            }

            for (var repNumber = 0; repNumber < totalRepititions - 1; repNumber++)
            {
                for (var lineNumber = 0; lineNumber < totalNumberOfOriginalLines; lineNumber++)
                {
                    // Originals are read by index each pass; clones go to the end, so they never
                    // shift the originals.
                    var originalEntity = (RichTextEntity)zoneContainerEntity.LabelEntities[lineNumber];
                    var clonedEntity = zoneContainerEntity.CloneTextLine(originalEntity);
                    // CloneTextLine sized the clone to the container; this restores the original's
                    // own width and rendered width.
                    originalEntity.CopyWidthAndRenderedWidthInformation(clonedEntity);
                    if (originalEntity.IsPlaceholderOrHasPickList())
                    {
                        ClearOutTemplateRelatedPropertiesFromRichTextEntity(clonedEntity);
                    }
                    // CloneTextLine emptied the text, so the original's text is copied back
                    // afterwards.
                    clonedEntity.Value.Text = originalEntity.Value.Text;
                    zoneContainerEntity.LabelEntities.Add(clonedEntity);
                }
            }

            // Renumbers so the copies get their block positions, then restacks every line.
            RenumberLines(zoneContainerEntity);
            ArrangeTextItems(zoneContainerEntity);
        }

        /// <summary>
        /// Stops the wire mark.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="alwaysHaveLinesTopToBottom">if set to <c>true</c> [always have lines top to bottom].</param>
        public static void StopWireMark(this ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            // Every line after the first block keeps its entity but loses its text and data scheme
            // link, so the copies become ordinary blank lines; the Value is assigned back after
            // editing.
            for (var i = zoneContainerEntity.LineNumberOfLastOriginalText + 1; i < zoneContainerEntity.LabelEntities.Count; i++)
            {
                var tempRichTextEntity = zoneContainerEntity.LabelEntities[i] as RichTextEntity;
                var tempText = tempRichTextEntity.Value;
                tempText.Text = string.Empty;
                tempRichTextEntity.Value = tempText;
                tempRichTextEntity.DataSchemeId = Guid.Empty; //The datascheme id needs to be removed to prevent continuing to lock text lines that may no longer be used
            }
            // With the copies blank, only the original block can contain used lines, so the last
            // used line becomes the new block end.
            zoneContainerEntity.LineNumberOfLastOriginalText = GetLastUsedLine(zoneContainerEntity);
            // The flag is cleared before refitting so AddRemoveLinesToStackedText does not take
            // its early wiremark return.
            zoneContainerEntity.IsWiremarked = false;

            // Reorders for the alignment first, then refits the line count to the container with
            // all lines kept.
            MoveEntitiesForBottomAndTopAlignment(zoneContainerEntity, alwaysHaveLinesTopToBottom);
            AddRemoveLinesToStackedText(zoneContainerEntity, true, false, alwaysHaveLinesTopToBottom);

            RenumberLines(zoneContainerEntity);
            ArrangeTextItems(zoneContainerEntity);
        }

        /// <summary>
        /// Duplicates the lines.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="zoneContainerToDuplicateFrom">The zone container to duplicate from.</param>
        public static void DuplicateLines(this ZoneContainerEntity zoneContainerEntity,
            ZoneContainerEntity zoneContainerToDuplicateFrom)
        {
            // Replaces this container's lines with blank copies of the other container's rich text
            // lines; entities of other types are skipped.
            zoneContainerEntity.LabelEntities.Clear();

            foreach (var entity in zoneContainerToDuplicateFrom.LabelEntities.OfType<RichTextEntity>())
            {
                var textEntityClone = entity.Clone() as RichTextEntity;
                textEntityClone.Value.Text = string.Empty; //Empty lines should also be blank in line mode
                textEntityClone.DataSchemeId = Guid.Empty; //The datascheme id should be removed for any lines that have been added for whatever reason
                textEntityClone.Parent = zoneContainerEntity;

                // The clone already came from a placeholder or pick list line, so its template
                // markers are cleared to make it a plain line.
                if (entity.IsPlaceholderOrHasPickList()) //We need to clear out the extra template related properties if this text is being cloned/replicated due to being newly created or from being wire marked (we want them to not be editable if they aren't in fixed form
                {
                    ClearOutTemplateRelatedPropertiesFromRichTextEntity(textEntityClone);
                }

                zoneContainerEntity.LabelEntities.Add(textEntityClone);
            }
        }

        /// <summary>
        /// Updates the blank lines to match.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="copyEntity">The copy entity.</param>
        public static void UpdateBlankLinesToMatch(this ZoneContainerEntity zoneContainerEntity, RichTextEntity copyEntity)
        {
            // Only lines whose text is exactly empty are reformatted from copyEntity; lines with
            // any text are left alone.
            foreach (var entity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>()
                .Where(entity => entity.Value.Text == string.Empty))
            {
                copyEntity.DuplicateEmptyLineModeLine(entity);
            }

            RenumberLines(zoneContainerEntity);
            ArrangeTextItems(zoneContainerEntity);
        }


        /// <summary>
        /// Gets the width of the max.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static double GetMaxWidth(this ZoneContainerEntity zoneContainerEntity)
        {
            // Widest rendered width among lines not generated by wiremarking, so repeated copies
            // never widen the result; 0 when no line qualifies.
            var maxWidth = .0;
            foreach (var entity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if(entity.RenderedWidthInLinemode > maxWidth && !entity.IsWiremarkGenerated())
                    maxWidth = entity.RenderedWidthInLinemode;
            }
            return maxWidth;
        }

        /// <summary>
        /// Gets the height of the max.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static double GetMaxHeight(this ZoneContainerEntity zoneContainerEntity)
        {
            var height = .0;
            int startLine = 0;
            int stopLine = 0;
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top)
            {
                startLine = 0;
                stopLine = GetLastUsedLine(zoneContainerEntity);
            }
            else if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                startLine = GetFirstUsedLine(zoneContainerEntity);
                // Bottom alignment counts down to the last entity's LineNumber, so trailing blank
                // lines are included.
                stopLine = ((RichTextEntity)zoneContainerEntity.LabelEntities.LastOrDefault()).LineNumber;
            }
            else if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
            {
                startLine = GetFirstUsedLine(zoneContainerEntity);
                stopLine = GetLastUsedLine(zoneContainerEntity);
            }


            //Start at first line in container
            //Go until last line in container
            for (int i = startLine; i <= stopLine; i++)
            {
                var entity = zoneContainerEntity.LabelEntities[i] as RichTextEntity;
                height += entity.Height;
            }

            return height;
        }


        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <returns></returns>
        public static RectangleF RotatedBoundsInInches(this ZoneContainerEntity zoneContainerEntity)
        {
            // The container's bounds are rotated about their own center by the container's
            // Rotation; every size calculation in this class starts from this rectangle.
            RectangleF bounds = zoneContainerEntity.GetBounds();
            bounds = bounds.Rotate(bounds.GetCenter(), zoneContainerEntity.Rotation);
            return bounds;
        }

        /// <summary>
        /// Gets the bounds in dots.
        /// </summary>
        /// <returns></returns>
        public static RectangleF RotatedBoundsInDots(this ZoneContainerEntity zoneContainerEntity)
        {
            // Same rotated rectangle converted from inches to dots.
            return zoneContainerEntity.RotatedBoundsInInches().InchesToDots();
        }

        #region Private Helper Methods

        /// <summary>
        /// Builds the wanted order in a temporary collection, then moves each entity in the live
        /// collection to its position there. Centered alignment without the flag builds an empty
        /// order, so only renumbering happens.
        /// </summary>
        public static void MoveEntitiesForBottomAndTopAlignment(this ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            var lastLineWithText = GetLastUsedLine(zoneContainerEntity);
            var firstLineWithText = GetFirstUsedLine(zoneContainerEntity);
            var lastEntityIndex = zoneContainerEntity.LabelEntities.Count - 1;

            EntityCollection tempEntityCollection = new EntityCollection();

            // The forced top-to-bottom order is the same as the Top case, whatever the alignment.
            if (alwaysHaveLinesTopToBottom)
            {
                for (int i = 0; i <= firstLineWithText - 1; i++)
                {
                    tempEntityCollection.Add(zoneContainerEntity.LabelEntities[i]);
                }
                for (int i = lastLineWithText; i >= firstLineWithText; i--)
                {
                    tempEntityCollection.Insert(0, zoneContainerEntity.LabelEntities[i]);
                }
            }
            else
            {
                switch (zoneContainerEntity.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        for (int i = 0; i <= lastLineWithText; i++)
                        {
                            tempEntityCollection.Add(zoneContainerEntity.LabelEntities[i]);
                        }
                        for (int i = lastEntityIndex; i >= lastLineWithText+1; i--)
                        {
                            tempEntityCollection.Insert(0, zoneContainerEntity.LabelEntities[i]);
                        }
                        break;
                    // Top: the result is the used span followed by the blank lines above it; lines
                    // after the span are not in the order and stay after it. Five lines used 2..3
                    // give 2, 3, 0, 1, then 4 keeps its place.
                    case VerticalAlignment.Top:
                        for (int i = 0; i <= firstLineWithText - 1; i++)
                        {
                            tempEntityCollection.Add(zoneContainerEntity.LabelEntities[i]);
                        }
                        for (int i = lastLineWithText; i >= firstLineWithText; i--)
                        {
                            tempEntityCollection.Insert(0, zoneContainerEntity.LabelEntities[i]);
                        }
                        break;
                }
            }

            // Each entity in the order is found by Equals in the live collection, removed and
            // inserted at its wanted index; going through the order from the front fixes positions
            // one by one from the top.
            foreach (EntityBase tempEntity in tempEntityCollection)
            {
                var tempIndex = tempEntityCollection.IndexOf(tempEntity);
                var indexedEntity = zoneContainerEntity.LabelEntities.FirstOrDefault(e => e.Equals(tempEntity));

                if (indexedEntity != null)
                {
                    var labelEntityIndex = zoneContainerEntity.LabelEntities.IndexOf(indexedEntity);
                    zoneContainerEntity.LabelEntities.RemoveAt(labelEntityIndex);
                    zoneContainerEntity.LabelEntities.Insert(tempIndex, indexedEntity);
                }
            }

            // Line numbers are stale after the moves, so they are reset from the new order.
            RenumberLines(zoneContainerEntity);
        }

        /// <summary>
        /// Adjusts the entities based on rotation.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void AdjustEntitiesBasedOnRotation(this ZoneContainerEntity zoneContainerEntity)
        {
            // Snaps every line to the rotated left edge and sets its width to the larger of its
            // rendered width and the container width: container 2.0 with rendered 1.5 gives 2.0,
            // rendered 2.5 gives 2.5.
            var rotatedBounds = zoneContainerEntity.RotatedBoundsInInches();

            foreach (RichTextEntity rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                rte.Position = new PointF((float)rotatedBounds.X, rte.Position.Y);
                if (rte.RenderedWidthInLinemode < rotatedBounds.Width) rte.Width = rotatedBounds.Width;
                else rte.Width = rte.RenderedWidthInLinemode;
            }
        }

        /// <summary>
        /// Adjusts the entities' width.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void AdjustEntitiesWidth(this ZoneContainerEntity zoneContainerEntity)
        {
            // Same width rule as AdjustEntitiesBasedOnRotation, leaving positions unchanged.
            var rotatedBounds = zoneContainerEntity.RotatedBoundsInInches();

            foreach (RichTextEntity rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (rte.RenderedWidthInLinemode < rotatedBounds.Width) rte.Width = rotatedBounds.Width;
                else rte.Width = rte.RenderedWidthInLinemode;
            }
        }

        /// <summary>
        /// Assignes the entities to match their line numbers.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        public static void AssignEntitiesToMatchLineNumbers(this ZoneContainerEntity zoneContainerEntity)
        {
            // The reverse of RenumberLines: places each line at the index equal to its LineNumber.
            // A null container is ignored.
            if (zoneContainerEntity == null) return;
            var rtes = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().OrderBy(e => e.LineNumber).ToList();
            for (var i = 0; i < zoneContainerEntity.LabelEntities.Count; i++)
            {
                // For each index the first line with that number after sorting is used; indices
                // with no matching line keep whatever is there, and later duplicates are not
                // placed.
                var lineRte = rtes.FirstOrDefault(e => e.LineNumber == i);
                if (lineRte != null) zoneContainerEntity.LabelEntities.SetIndexToItem(i, lineRte);
            }
        }

        /// <summary>
        /// Gets the total line bounds.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static double GetTotalLineBounds(this ZoneContainerEntity zoneContainerEntity)
        {
            // Sums heights of the rich text entities returned by GetAllEntities.
            double totalLineBounds = 0;

            IEnumerable<EntityBase> entities = zoneContainerEntity.LabelEntities.GetAllEntities();

            if (entities != null && entities.OfType<RichTextEntity>().Count() > 0)
            {
                foreach (var entity in entities.OfType<RichTextEntity>().ToList())
                {
                    totalLineBounds += entity.Height;
                }
            }

            // A zero total is replaced by the first entity's height, so a non-empty container
            // never reports zero; an empty container still gives 0.
            if (totalLineBounds == 0 && zoneContainerEntity.LabelEntities.Any())
            {
                totalLineBounds = zoneContainerEntity.LabelEntities.First().Height;
            }

            return totalLineBounds;
        }

        /// <summary>
        /// Gets the last used line number.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static int GetLastUsedLineNumber(this ZoneContainerEntity zoneContainerEntity)
        {
            // Returns the LineNumber of the last line with non-empty text, or -1 when all lines
            // are empty. Unlike GetLastUsedLine it ignores placeholder and wiremark tests and does
            // not return 0 for none.
            var lineNumber = -1;

            // The cast picks Enumerable.Reverse, which yields a reversed sequence and leaves the
            // collection's order unchanged; the foreach cast throws for a non-RichTextEntity
            // entry.
            foreach (RichTextEntity entity in ((IEnumerable<EntityBase>)zoneContainerEntity.LabelEntities).Reverse())
            {
                if (entity.Value.Text != string.Empty)
                {
                    lineNumber = entity.LineNumber;
                    break;
                }
            }
            return lineNumber;
        }

        /// <summary>
        /// Appends a Line to Zone Container Entity if the Zone Container Entity is in WireMark Mode.
        /// The Last Original Line of Text (not the line of text which was cloned) will be cloned and added at the end of the list.
        /// </summary>
        /// <param name="zoneContainerEntity">Zone Container Entity being Appended</param>
        /// <returns></returns>
        public static RichTextEntity AppendLineForWireMarkMode(this ZoneContainerEntity zoneContainerEntity)
        {
            // Rebuilds wiremark mode with one more original line: stops wiremarking, compacts the
            // text to the top, drops every line after the originals, adds one blank line if it
            // fits, and restarts wiremarking so the larger block repeats. Returns the added line,
            // or null when it did not fit or the container was not wiremarked.
            if (zoneContainerEntity == null) throw new ArgumentNullException("zoneContainerEntity");

            if (!zoneContainerEntity.IsWiremarked)
                return null;

            RichTextEntity dummyFirstLineCopyEntity = null;

            // Stopping first blanks the copies and lays the lines top to bottom, so the original
            // block sits at the start before trimming.
            StopWireMark(zoneContainerEntity, true);
            MoveUsedLinesToTop(zoneContainerEntity);

            // Walks from the end down to just after the last original line so the indices still to
            // visit stay valid.
            for (var i = zoneContainerEntity.LabelEntities.Count - 1; i > zoneContainerEntity.LineNumberOfLastOriginalText; i--)
            {
                zoneContainerEntity.LabelEntities.Remove(zoneContainerEntity.LabelEntities[i]);
            }

            if (AddLineIfFits(zoneContainerEntity))
            {
                //This first line needs to be replaced by a Dummy Text which is later searched and then has its text set to an empty string
                dummyFirstLineCopyEntity = (RichTextEntity)zoneContainerEntity.LabelEntities[zoneContainerEntity.LineNumberOfLastOriginalText+1];
                // The marker text is non-empty, which is what the used-line scans in StartWireMark
                // test, and the same string is matched below to blank the line and its copies
                // again.
                dummyFirstLineCopyEntity.Value.Text = "DummyText\x03";
            }

            zoneContainerEntity.StartWireMark();

            if (dummyFirstLineCopyEntity != null)
            {
                // Once the block is repeated, every line holding the marker, compared ignoring
                // case, is set back to empty text.
                foreach (var l in zoneContainerEntity.LabelEntities.Cast<RichTextEntity>().Where(rte => string.Equals(rte.Value.Text, "DummyText\x03", StringComparison.OrdinalIgnoreCase)))
                    l.Value.Text = string.Empty;
            }

            return dummyFirstLineCopyEntity;
        }

        /// <summary>
        /// Copies the width and rendered width information.
        /// </summary>
        /// <param name="richTextEntity">The Entity Copying From.</param>
        /// <param name="copyToEntity">The Entity Copying To.</param>
        public static void CopyWidthAndRenderedWidthInformation(this RichTextEntity richTextEntity, RichTextEntity copyToEntity)
        {
            // Either argument being null makes this a silent no-op.
            if (richTextEntity == null || copyToEntity == null) return;

            copyToEntity.Width = richTextEntity.Width;
            copyToEntity.RenderedWidthInLinemode = richTextEntity.RenderedWidthInLinemode;
        }

        /// <summary>
        /// Adds or Removes the lines when the Label Container is verticaly aliagned to the top or the bottom
        /// </summary>
        /// <param name="zoneContainerEntity">Label Container</param>
        /// <param name="alwaysHaveLinesTopToBottom"></param>
        /// <returns>Lines were removed or added.</returns>
        private static bool AddRemoveLinesToStackedTextVerticallyAlignedTopBottom(ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            // Centered containers are refused because lines are only added or removed at one end
            // here.
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
                throw new ArgumentException("This method should not be called for vertical centering.");

            //False = wasn't changed
            //True = was changed
            bool linesWereChanged = false;

            var linesToDelete = new List<EntityBase>();
            int numberOfLinesToAdd = GetNumberOfLinesToAdd(zoneContainerEntity);
            int numberOfLinesToRemove;

            for (var i = 0; i < numberOfLinesToAdd; i++)
            {
                // The last line is the template for top alignment; for bottom alignment that clone
                // is replaced by one of the first line.
                var clonedTextLine = zoneContainerEntity.CloneTextLine((RichTextEntity)zoneContainerEntity.LabelEntities.Last());
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    clonedTextLine = zoneContainerEntity.CloneTextLine((RichTextEntity)zoneContainerEntity.LabelEntities.First());
                }

                // The clone is placed one line below its source; later arranging recomputes the Y.
                clonedTextLine.Position = new PointF(clonedTextLine.Position.X, (float)(clonedTextLine.Position.Y + clonedTextLine.Height));
                // Added lines carry no pick list, placeholder, prompt or data scheme link, so they
                // start as plain blank lines.
                clonedTextLine.RemoveBoolProperty("HAS_PICKLIST");
                clonedTextLine.RemoveBoolProperty(DynamicPropertyConstants.Placeholder);
                clonedTextLine.RemoveStringProperty("TEMPLATE_PROMPT");
                clonedTextLine.DataSchemeId = Guid.Empty;
                clonedTextLine.Value.Text = string.Empty;

                // Top alignment, or the forced order, numbers the clone as the next index; bottom
                // alignment numbers it 0. RenumberLines below resets all numbers from list order
                // either way.
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top || alwaysHaveLinesTopToBottom)
                {
                    clonedTextLine.LineNumber = zoneContainerEntity.LabelEntities.Count;
                    zoneContainerEntity.AddLabelEntity(clonedTextLine);
                }
                else
                {
                    clonedTextLine.LineNumber = 0;
                    zoneContainerEntity.AddLabelEntity(clonedTextLine);
                
                }
                linesWereChanged = true;
            }

            // Wiremarked containers count by height only; others also keep lines that hold text.
            if (zoneContainerEntity.IsWiremarked) numberOfLinesToRemove = GetNumberOfLinesToRemoveForWiremark(zoneContainerEntity);
            else numberOfLinesToRemove = GetNumberOfLinesToRemove(zoneContainerEntity);

            // Bottom alignment trims from the start of the list, the top of the container, and
            // otherwise from the end; lines are collected first so removal does not shift the
            // indices read.
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom && !alwaysHaveLinesTopToBottom)
            {
                for (var i = 0; i < numberOfLinesToRemove; i++)
                {
                    linesToDelete.Add(zoneContainerEntity.LabelEntities[i]);
                    linesWereChanged = true;
                }
            }
            else
            {
                for (var i = 0; i < numberOfLinesToRemove; i++)
                {
                    linesToDelete.Add(zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1 - i]);
                    linesWereChanged = true;
                }
            }

            //Do we need to delete any lines from the set?
            //If we delete any entity, then tell the calling entity that something changed
            foreach (var tempEntity in linesToDelete)
            {
                // The last remaining line is never removed.
                if (zoneContainerEntity.LabelEntities.Count > 1)
                {
                    zoneContainerEntity.LabelEntities.Remove(tempEntity);
                    // Mirror-linked copies of a removed line in other containers of the region are
                    // removed from their own containers too.
                    if (tempEntity.GetMirrorLinkedEntityIds().Any())
                    {
                        foreach (Guid textEntityGuid in tempEntity.GetMirrorLinkedEntityIds())
                        {
                            var linkedEntity = tempEntity.ParentRegion.LabelEntities.GetNonContainerEntities().FirstOrDefault(le => le.ID.Equals(textEntityGuid)) as RichTextEntity;
                            if (linkedEntity != null)
                                linkedEntity.ParentZoneContainer.RemoveLabelEntity(linkedEntity);
                        }
                    }
                }
            }

            RenumberLines(zoneContainerEntity);

            // After the count changes, mirror links are rebuilt for each label content whose
            // number appears in this container's label list.
            if (zoneContainerEntity.ParentRegion != null && zoneContainerEntity.ParentRegion.HasMirrorLinkedEntities)
            {
                foreach (var lc in zoneContainerEntity.ParentRegion.LabelContents.Where(lc => zoneContainerEntity.ParentRegion.LabelContents.FindLabelEntity(zoneContainerEntity).Labels.Contains(lc.LabelNumber)))
                {
                    zoneContainerEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(lc);
                }
            }
            // A wiremarked container records the first non-empty line's number and then rebuilds
            // its repeated blocks; StartWireMark sets LineNumberOfLastOriginalText again from the
            // used span.
            if (zoneContainerEntity.IsWiremarked)
            {
                var firstNonEmptyLine = zoneContainerEntity.LabelEntities.FirstOrDefault(le => !((RichTextEntity)le).Value.IsEmpty) as RichTextEntity;
                if(firstNonEmptyLine != null)
                {
                    zoneContainerEntity.LineNumberOfLastOriginalText = firstNonEmptyLine.LineNumber;
                }
                zoneContainerEntity.StartWireMark();
            }
            return linesWereChanged;
        }

        /// <summary>
        /// Adds or Removes the lines when the Label Container is verticaly aliagned to the center
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <param name="useAllLines"></param>
        /// <returns></returns>
        private static bool AddRemoveLinesToStackedTextVerticallyAlignedCentered(ZoneContainerEntity zoneContainerEntity, bool useAllLines)
        {
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top ||
                zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
                throw new ArgumentException("This method should not be called for vertical top/bottom.");

            //If all of the lines are empty, then use all of the lines
            if (zoneContainerEntity.GetLastUsedLineNumber() == -1)
            {
                useAllLines = true;
            }

            bool linesWereChanged = false;

            // Blank lines outside the used span are removed first, so the padding below is rebuilt
            // around the text.
            if (!useAllLines)
            {
                linesWereChanged = zoneContainerEntity.DeleteBlankLinesForVerticalCenterAlignment();
            }

            RectangleF bounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalLineBounds = GetTotalLineBounds(zoneContainerEntity);
            var containerHeight = bounds.Height;

            // Removes from the end while the stack is taller than the container, never index 0.
            // Container 1.0 with five 0.25 lines: total 1.25, one removed, 1.0 is not greater,
            // stop.
            for (var lc = zoneContainerEntity.LabelEntities.Count - 1; lc > 0 && totalLineBounds > containerHeight; lc--)
            {
                var itemToRemove = zoneContainerEntity.LabelEntities[lc];
                totalLineBounds -= itemToRemove.Height;
                zoneContainerEntity.RemoveLabelEntity(itemToRemove);
                if (itemToRemove.GetMirrorLinkedEntityIds().Any())
                {
                    foreach (Guid textEntityGuid in itemToRemove.GetMirrorLinkedEntityIds())
                    {
                        var linkedEntity = itemToRemove.ParentRegion.LabelEntities.GetAllEntities().FirstOrDefault(le => le.ID.Equals(textEntityGuid)) as RichTextEntity;
                        if (linkedEntity != null)
                            linkedEntity.ParentZoneContainer.RemoveLabelEntity(linkedEntity);
                    }
                }
                linesWereChanged = true;
            }
            // The last remaining line is the template and height for every added line.
            var lastEntity = (RichTextEntity)zoneContainerEntity.LabelEntities.Last();
            var lastEntityBounds = lastEntity.Height;

            while (totalLineBounds < containerHeight)
            {
                if (totalLineBounds + lastEntityBounds * 2 > containerHeight)
                {
                    break;
                }

                var clonedItem = zoneContainerEntity.CloneTextLine(lastEntity);
                // The top clone is numbered 0 and the end clone is appended; the renumber below
                // makes all numbers match list order.
                clonedItem.LineNumber = 0;
                zoneContainerEntity.AddLabelEntity(clonedItem);

                clonedItem = zoneContainerEntity.CloneTextLine(lastEntity);
                zoneContainerEntity.AppendEntityToEnd(clonedItem);

                totalLineBounds += lastEntityBounds * 2;
                linesWereChanged = true;
            }
            // Numbers are reset before mirror links and wiremark blocks, which both use them.
            RenumberLines(zoneContainerEntity);

            if (zoneContainerEntity.ParentRegion != null && zoneContainerEntity.ParentRegion.HasMirrorLinkedEntities)
            {
                foreach (var lc in zoneContainerEntity.ParentRegion.LabelContents.Where(lc => zoneContainerEntity.ParentRegion.LabelContents.FindLabelEntity(zoneContainerEntity).Labels.Contains(lc.LabelNumber)))
                {
                    zoneContainerEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(lc);
                }
            }

            // Same wiremark rebuild as the top/bottom variant, using the new line count.
            if (zoneContainerEntity.IsWiremarked)
            {
                var firstNonEmptyLine = zoneContainerEntity.LabelEntities.FirstOrDefault(le => !((RichTextEntity)le).Value.IsEmpty) as RichTextEntity;
                if(firstNonEmptyLine !=null)
                {
                    zoneContainerEntity.LineNumberOfLastOriginalText = firstNonEmptyLine.LineNumber;
                }
                zoneContainerEntity.StartWireMark();
            }

            return linesWereChanged;
        }

        /// <summary>
        /// Move all of the lines used for text to the top. Blank lines will be at the bottom
        /// </summary>
        /// <param name="zoneContainerEntity">zone Container Entity Being Updated</param>
        private static void MoveUsedLinesToTop(ZoneContainerEntity zoneContainerEntity)
        {
            // Reorders the lines as the used span, then the blank lines above it, then the lines
            // below it. Five lines used 2..3 give 2, 3, 0, 1, 4. LineNumber is used as an index,
            // so numbers must match list order on entry.
            if (zoneContainerEntity == null) throw new ArgumentNullException("zoneContainerEntity");

            var newLabelEntities = new EntityCollection();
            int firstUsedLine = GetFirstUsedLine(zoneContainerEntity);
            int lastUsedLine = GetLastUsedLine(zoneContainerEntity);

            for (int i = firstUsedLine; i <= lastUsedLine; i++)
            {
                newLabelEntities.Add(zoneContainerEntity.LabelEntities[i]);
            }
            for (int i = 0; i < firstUsedLine; i++)
            {
                newLabelEntities.Add(zoneContainerEntity.LabelEntities[i]);
            }
            for (int i = lastUsedLine + 1; i < zoneContainerEntity.LabelEntities.Count; i++)
            {
                newLabelEntities.Add(zoneContainerEntity.LabelEntities[i]);
            }

            // The collection is rebuilt by clearing and re-adding in the new order, then
            // renumbered.
            zoneContainerEntity.LabelEntities.Clear();

            foreach (EntityBase entity in newLabelEntities)
            {
                zoneContainerEntity.LabelEntities.Add(entity);
            }
            RenumberLines(zoneContainerEntity);
        }

        /// <summary>
        /// Deletes the blank lines for vertical center alignment.
        /// </summary>
        /// <param name="lineNumberToTreatAsNotEmpty">The line number to treat as not empty.</param>
        /// <returns></returns>
        private static bool DeleteBlankLinesForVerticalCenterAlignment(this ZoneContainerEntity zoneContainerEntity, int? lineNumberToTreatAsNotEmpty = null)
        {
            // Only centered containers are trimmed; other alignments return false with no changes.
            if (zoneContainerEntity.VerticalAlignment != VerticalAlignment.Center) return false;

            var linesWereChanged = false;
            var firstUsedLine = GetFirstUsedLine(zoneContainerEntity);
            var lastUsedLine = GetLastUsedLine(zoneContainerEntity);
            var linesToDelete = new List<RichTextEntity>();

            foreach (RichTextEntity line in zoneContainerEntity.LabelEntities)
            {
                // Lines outside the used span are deleted, except one whose number equals
                // lineNumberToTreatAsNotEmpty when that is given.
                if (line.LineNumber < firstUsedLine || line.LineNumber > lastUsedLine)
                {
                    if (!lineNumberToTreatAsNotEmpty.HasValue || lineNumberToTreatAsNotEmpty.Value != line.LineNumber)
                        linesToDelete.Add(line);
                }
            }

            foreach (var line in linesToDelete)
            {
                linesWereChanged = true;
                zoneContainerEntity.LabelEntities.Remove(line);
            }
            // Renumbers even when nothing was removed.
            zoneContainerEntity.RenumberLines();

            return linesWereChanged;
        }

        /// <summary>
        /// Gets the nuber of Text Lines to Add.
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <returns></returns>
        private static int GetNumberOfLinesToAdd(ZoneContainerEntity zoneContainerEntity)
        {
            int lines = 0;

            RectangleF bounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalLineBounds = GetTotalLineBounds(zoneContainerEntity);
            var lastEntityBounds = zoneContainerEntity.LabelEntities.Last().Height;
            var containerHeight = bounds.Height;

            lines = (int)Math.Floor((containerHeight - totalLineBounds) / lastEntityBounds);

            return lines;
        }

        /// <summary>
        /// Gets the number of Text Lines to Remove
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <returns></returns>
        private static int GetNumberOfLinesToRemove(ZoneContainerEntity zoneContainerEntity)
        {
            // Walks from the container's start edge, from the end of the list for bottom
            // alignment, adding heights; a line is kept while the running total stays strictly
            // below the height or when it holds text. The count removed is total lines minus kept
            // lines.
            var linesToDelete = 0;
            RectangleF bounds = zoneContainerEntity.RotatedBoundsInInches();
            int index = 0;
            var totalLineBounds = 0.0;
            var containerHeight = bounds.Height;

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                foreach (RichTextEntity rte in ((IEnumerable<EntityBase>)zoneContainerEntity.LabelEntities).Reverse())
                {
                    totalLineBounds += rte.Height;
                    // Five blank 0.25 lines in a 1.0 container: totals 0.25, 0.5, 0.75 keep three,
                    // 1.0 and 1.25 do not, so 2 are removed. A line with text past the limit is
                    // still kept.
                    if (totalLineBounds < containerHeight || rte.Value.Text != string.Empty)
                    {
                        index++;
                    }
                }
            }
            else
            {
                foreach (RichTextEntity rte in zoneContainerEntity.LabelEntities)
                {
                    totalLineBounds += rte.Height;
                    if (totalLineBounds < containerHeight || rte.Value.Text != string.Empty)
                    {
                        index++;
                    }
                }
            }

            linesToDelete = zoneContainerEntity.LabelEntities.Count - index;

            return linesToDelete;
        }

        /// <summary>
        /// Gets the number of Text Lines to Remove
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <returns></returns>
        private static int GetNumberOfLinesToRemoveForWiremark(ZoneContainerEntity zoneContainerEntity)
        {
            // Same height walk as GetNumberOfLinesToRemove, always from the top and without the
            // text exception, so a wiremarked container keeps only lines whose running total stays
            // strictly below the height.
            var linesToKeep = 0;
            int index = 0;
            var totalLineBounds = 0.0;
            var containerHeight = zoneContainerEntity.RotatedBoundsInInches().Height;

            foreach (RichTextEntity rte in zoneContainerEntity.LabelEntities)
            {
                totalLineBounds += rte.Height;
                if (totalLineBounds < containerHeight)
                {
                    index++;
                }
            }
            // The returned value is the number of lines that fall outside that height.
            linesToKeep = zoneContainerEntity.LabelEntities.Count - index;
            return linesToKeep;
        }

        /// <summary>
        /// Gets the first used line.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static int GetFirstUsedLine(this ZoneContainerEntity zoneContainerEntity)
        {
            var firstUsedLine = 0;
            foreach (var rte in zoneContainerEntity.LabelEntities.GetAllEntities().ToList().OfType<RichTextEntity>())
            {
                if ((rte.Value.Text != string.Empty && !rte.IsWiremarkGenerated()) || rte.IsPlaceholderOrHasPickList())
                {
                    firstUsedLine = rte.LineNumber;
                    break;
                }
            }

            return firstUsedLine;
        }

        /// <summary>
        /// Gets the last used line.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <returns></returns>
        public static int GetLastUsedLine(this ZoneContainerEntity zoneContainerEntity)
        {
            // Mirror of GetFirstUsedLine scanning from the end; it also returns 0 when no line is
            // used.
            var lastUsedLine = 0;

            foreach (var rte in zoneContainerEntity.LabelEntities.GetAllEntities().ToList().OfType<RichTextEntity>().Reverse())
            {
                if ((rte.Value.Text != string.Empty && !rte.IsWiremarkGenerated()) || rte.IsPlaceholderOrHasPickList())
                {
                    lastUsedLine = rte.LineNumber;
                    break;
                }
            }

            return lastUsedLine;
        }

        /// <summary>
        /// Gets the total used line bounds.
        /// </summary>
        /// <param name="zoneContainerEntity">The zone container entity.</param>
        /// <param name="startAtTopOfLabel">if set to <c>true</c> [start at top of label].</param>
        /// <returns></returns>
        private static double GetTotalUsedLineBounds(ZoneContainerEntity zoneContainerEntity, bool startAtTopOfLabel = false)
        {
            double totalLineBounds = 0;
            var firstLineToStartAt = GetFirstUsedLine(zoneContainerEntity);
            var lastLineToEndAt = GetLastUsedLine(zoneContainerEntity);

            if (startAtTopOfLabel) firstLineToStartAt = 0;

            foreach (var entity in zoneContainerEntity.LabelEntities.GetAllEntities().ToList().OfType<RichTextEntity>())
            {
                if (entity.LineNumber >= firstLineToStartAt && entity.LineNumber <= lastLineToEndAt) totalLineBounds += entity.Height;
            }

            // A zero total falls back to the first line's height, so StartWireMark's repetition
            // count divides by a line height rather than zero; First throws on an empty container.
            if (totalLineBounds == 0)
            {
                totalLineBounds = zoneContainerEntity.LabelEntities.First().Height;
            }

            return totalLineBounds;

        }

        /// <summary>
        /// Clears out template related properties from rich text entity.
        /// </summary>
        /// <param name="entityToClear">The rich text entity whose extraneous properties are being cleared.</param>
        /// <returns></returns>
        private static RichTextEntity ClearOutTemplateRelatedPropertiesFromRichTextEntity(RichTextEntity entityToClear)
        {
            // Strips template markers so the line is a plain line: hint text, template flag, pick
            // list and placeholder flags, and prompt. The same instance is returned.
            entityToClear.HintText = null;
            entityToClear.IsTemplate = false;
            entityToClear.SetProperty("HAS_PICKLIST", false);
            entityToClear.SetProperty(DynamicPropertyConstants.Placeholder, false);
            entityToClear.SetProperty("TEMPLATE_PROMPT", (string)null);
            return entityToClear;
        }
        #endregion
    }
}
