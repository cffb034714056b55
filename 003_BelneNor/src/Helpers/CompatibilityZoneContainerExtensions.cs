using PE.UDF.Enumerations;
using CymeNia.UDF;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;
using PointF = System.Drawing.PointF;
using CymeNia.UDF.Extensions;
using System.Drawing;

namespace BelneNor.Helpers
{
    /// <summary>
    /// Performs design migration to handle legacy design behavior
    /// </summary>
    internal static class CompatibilityZoneContainerExtensions
    {
        #region Extension Methods

        #region Compatibility related extension methods

        /// <summary>
        /// Fits the stacked text lines to the rotated height of the container. Center alignment
        /// goes to the centered routine and Top or Bottom to the top/bottom routine. Returns true
        /// when lines were added or removed.
        /// </summary>
        internal static bool CompatibilityAddRemoveLinesToStackedText(this ZoneContainerEntity zoneContainerEntity, bool useAllLines = false,
          bool addOrRemoveLinesDueToRotation = false, bool alwaysHaveLinesTopToBottom = false)
        {
            // A wiremarked container is left alone unless the call comes from a rotation, and then
            // it returns false with no change.
            if (zoneContainerEntity.IsWiremarked && !addOrRemoveLinesDueToRotation)
            {
                // there is only one big line so we can rotate this without worrying about line behavior
                return false;

            }

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
            {
                return AddRemoveLinesToStackedTextVerticallyAlignedCentered(zoneContainerEntity, useAllLines);
            }

            return AddRemoveLinesToStackedTextVerticallyAlignedTopBottom(zoneContainerEntity, alwaysHaveLinesTopToBottom);
        }

        /// <summary>
        /// Makes an empty line with the same formatting as the given line, owned by this container.
        /// It throws on a null line. The caller has to add the result to a collection itself.
        /// </summary>
        public static RichTextEntity CloneTextLine(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            if (richTextEntity == null)
            {
                throw new ArgumentNullException("richTextEntity");
            }

            RichTextEntity retVal = (RichTextEntity)richTextEntity.Clone();

            retVal.Parent = zoneContainerEntity;
            retVal.ParentRegion = zoneContainerEntity.ParentRegion;

            retVal.IsWrapText = true;
            retVal.CanResize = false;

            // Placeholder and pick-list lines get a fresh hint document, so the clone carries no
            // hint text from the source line.
            if (retVal.IsPlaceholderOrHasPickList())
            {
                retVal.HintText = new RichTextDocument();
            }

            retVal.ClearAllPropertyCollections();
            retVal.Value.Text = string.Empty;

            // the entity width is in inches
            retVal.Width = zoneContainerEntity.RotatedBoundsInInches().Width;
            // The data scheme link is kept only for wiremarked containers. A plain added line
            // starts with no data binding.
            if (!zoneContainerEntity.IsWiremarked)
            {
                retVal.DataSchemeId = Guid.Empty;
            }

            retVal.RenderedWidthInLinemode = zoneContainerEntity.RotatedBoundsInInches().Width;

            return retVal;
        }

        #endregion

        #region Extension methods private

        /// <summary>
        /// if lines are removed, return true
        /// </summary>
        private static bool AddRemoveLinesToStackedTextVerticallyAlignedTopBottom(ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
            {
                throw new ArgumentException("This method should not be called for vertical centering.");
            }

            bool retVal = false;

            List<RichTextEntity> lines = new List<RichTextEntity>();
            // This count can be zero or negative, and then the loop adds nothing. It divides by
            // the last line's height, so the container must hold at least one line.
            int numberOfLinesToAdd = GetNumberOfLinesToAdd(zoneContainerEntity);

            for (int i = 0; i < numberOfLinesToAdd; i++)
            {
                // create our entity
                var clonedTextLine = zoneContainerEntity.CloneTextLine((RichTextEntity)zoneContainerEntity.LabelEntities.Last());
                // For Bottom alignment the clone is taken from the first line and placed one line
                // height above it. Otherwise it is taken from the last line and placed one line
                // height below. The first clone, made from the last line, is overwritten in the
                // Bottom case.
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom && !alwaysHaveLinesTopToBottom)
                {
                    clonedTextLine = zoneContainerEntity.CloneTextLine((RichTextEntity)zoneContainerEntity.LabelEntities.First());
                    clonedTextLine.Position = new PointF(clonedTextLine.Position.X, (float)(clonedTextLine.Position.Y - clonedTextLine.Height));
                }
                else
                {
                    clonedTextLine.Position = new PointF(clonedTextLine.Position.X, (float)(clonedTextLine.Position.Y + clonedTextLine.Height));
                }

                // A new line must not inherit pick-list, placeholder or template-prompt behaviour
                // from the line it was cloned from.
                clonedTextLine.RemoveBoolProperty("HAS_PICKLIST");
                clonedTextLine.RemoveBoolProperty(DynamicPropertyConstants.Placeholder);
                clonedTextLine.RemoveStringProperty("TEMPLATE_PROMPT");

                clonedTextLine.DataSchemeId = Guid.Empty;
                clonedTextLine.Value.Text = string.Empty;
                // Keeps the empty line from being dropped for having no text, so the padding lines
                // stay in place.
                clonedTextLine.PreserveOnEmptyText = true;

                //add it to the front or back of the collection
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top || alwaysHaveLinesTopToBottom)
                {
                    // Top alignment appends the line after the copied last line number. Bottom
                    // alignment uses zero so the line sorts first. RenumberLines below makes the
                    // numbers consecutive again.
                    clonedTextLine.LineNumber++;
                    zoneContainerEntity.AddLabelEntity(clonedTextLine);

                }
                else
                {
                    clonedTextLine.LineNumber = 0;
                    zoneContainerEntity.AddLabelEntity(clonedTextLine);
                }

                retVal = true;
            }

            // now start removing lines starting at the end if we need to

            if (zoneContainerEntity.IsWiremarked)
            {
                lines = GetLinesToRemoveForWiremark(zoneContainerEntity);
            }
            else
            {
                lines = GetLinesToRemove(zoneContainerEntity);
            }

            // With Bottom alignment forced top-to-bottom, no lines are removed here.
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom && alwaysHaveLinesTopToBottom)
            {
                lines.Clear();
            }

            // This overwrites the flag set by the add loop, so the method returns true only when
            // lines are removed, as the summary says.
            retVal = lines.Count() > 0;
            foreach (var l in lines)
            {
                // The container always keeps at least one line, even if that line still overflows.
                if (zoneContainerEntity.LabelEntities.Count > 1)
                {
                    zoneContainerEntity.LabelEntities.Remove(l);
                    if (l.GetMirrorLinkedEntityIds().Any())
                    {
                        foreach (var textEntityGuid in l.GetMirrorLinkedEntityIds())
                        {
                            // Mirror-linked copies of a removed line sit in other containers of
                            // the region. They are looked up by ID and removed from their own
                            // container.
                            var rte = l.ParentRegion.LabelEntities.GetNonContainerEntities().FirstOrDefault(le => le.ID.Equals(textEntityGuid)) as RichTextEntity;
                            if (rte != null)
                            {
                                rte.ParentZoneContainer.RemoveLabelEntity(rte);
                            }
                        }
                    }
                }
            }

            // Renumbering has to happen before mirror links are rebuilt, so the links match the
            // new line numbers.
            zoneContainerEntity.RenumberLines();
            //this is so we can remove mirror linked entities for the label contents that need to interact with this
            if (zoneContainerEntity.ParentRegion != null && zoneContainerEntity.ParentRegion.HasMirrorLinkedEntities)
            {
                // Only the label contents that contain this container are relinked.
                foreach (LabelContent labelContent in zoneContainerEntity.ParentRegion.LabelContents.Where(lc => zoneContainerEntity.ParentRegion.LabelContents.FindLabelEntity(zoneContainerEntity).Labels.Contains(lc.LabelNumber)))
                {
                    zoneContainerEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(labelContent);
                }
            }

            if (zoneContainerEntity.IsWiremarked)
            {
                // WIREMARKED entities need to know what the last line of ORIGINAL text is.
                RichTextEntity lastOriginalLine = (RichTextEntity)zoneContainerEntity.LabelEntities.FirstOrDefault(le => !((RichTextEntity)le).Value.IsEmpty);
                if (lastOriginalLine != null)
                {
                    zoneContainerEntity.LineNumberOfLastOriginalText = lastOriginalLine.LineNumber;
                }

                zoneContainerEntity.StartWireMark();
            }

            return retVal;
        }

        /// <summary>
        /// Picks the empty lines that end below the bottom of the rotated bounds. Lines with text
        /// are never chosen. Example: with a height of 1.0 in and five 0.25 in lines, the fifth
        /// line ends at 1.25 in and is chosen if it is empty.
        /// </summary>
        private static List<RichTextEntity> GetLinesToRemove(ZoneContainerEntity zoneContainerEntity)
        {
            RectangleF bounds = zoneContainerEntity.RotatedBoundsInInches();
            double totalHeight = 0;
            double labelHeight = bounds.Height; // rotated bounds are already converted to inches

            var lines = new List<RichTextEntity>();
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                // For Bottom alignment, lines with text are summed first, so the empty lines get
                // counted at the end and are the ones removed. OrderBy is stable, so lines keep
                // their order within each group.
                foreach (RichTextEntity line in zoneContainerEntity.LabelEntities.OrderBy(e => string.IsNullOrEmpty((e as RichTextEntity).Value.Text)))
                {
                    totalHeight += line.Height;
                    if (totalHeight > labelHeight && line.Value.Text == string.Empty)
                    {
                        lines.Add(line);
                    }
                }
            }
            else
            {
                // Get the lines to remove - start from the beginning because we may be using all lines (reflow.)  Blank out lines that are extraneous, we don't want
                // length to change.
                foreach (RichTextEntity line in zoneContainerEntity.LabelEntities)
                {
                    totalHeight += line.Height;
                    if (totalHeight > labelHeight && line.Value.Text == string.Empty)
                    {
                        lines.Add(line);
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// Unlike GetLinesToRemove, this removes every line past the height, even lines that have
        /// text.
        /// </summary>
        private static List<RichTextEntity> GetLinesToRemoveForWiremark(ZoneContainerEntity zoneContainerEntity)
        {
            double totalHeight = 0;
            double labelHeight = zoneContainerEntity.RotatedBoundsInInches().Height;

            var lines = new List<RichTextEntity>();

            // Get the lines to remove - start from the beginning because we may be using all lines (reflow.)  Blank out lines that are extraneous, we don't want
            // length to change.
            foreach (RichTextEntity line in zoneContainerEntity.LabelEntities)
            {
                totalHeight += line.Height;
                if (totalHeight > labelHeight)
                {
                    lines.Add(line);
                }
            }

            return lines;
        }

        private static int GetNumberOfLinesToAdd(ZoneContainerEntity zoneContainerEntity)
        {
            RectangleF bounds = zoneContainerEntity.RotatedBoundsInInches();

            double totalHeight = zoneContainerEntity.GetTotalLineBounds();
            double lineHeightEach = zoneContainerEntity.LabelEntities.Last().Height;

            // Example: a height of 1.0 in, 0.6 in already in use and 0.2 in lines gives floor(0.4
            // / 0.2) = 2 lines. Floor means a partial line is never added.
            return (int)Math.Floor((bounds.Height - totalHeight) / lineHeightEach);
        }

        private static bool AddRemoveLinesToStackedTextVerticallyAlignedCentered(ZoneContainerEntity zoneContainerEntity, bool useAllLines)
        {
            /* underscores count as lines, use 3 of them for white space measuring:
            *************************

            Cell1 UPC -- who knows how many lines this has
            ___________________________

            Cell 2 UPC
            ___________________________

            Cell3 UPC

            _____________________________
            *************************
             */
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top ||
                zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                throw new ArgumentException("This method should not be called for vertical top/bottom.");
            }

            // A result of -1 means no line is used, so all lines are kept and blank-line pruning
            // is skipped.
            if (zoneContainerEntity.GetLastUsedLineNumber() == -1)
            {
                useAllLines = true;
            }

            bool retVal = false;

            if (!useAllLines)
            {
                retVal = zoneContainerEntity.DeleteBlankLinesForVerticalCenterAlignment();
            }

            RectangleF bounds = zoneContainerEntity.RotatedBoundsInInches();

            double total = zoneContainerEntity.GetTotalLineBounds();
            double labelHeight = bounds.Height;

            // Removes lines from the end while the total is too tall. i > 0 keeps the first line,
            // so at least one line always stays.
            for (int i = zoneContainerEntity.LabelEntities.Count - 1; i > 0 && total > labelHeight; i--)
            {
                var ent = zoneContainerEntity.LabelEntities[i];
                total -= ent.Height;
                zoneContainerEntity.RemoveLabelEntity(ent);
                if (ent.GetMirrorLinkedEntityIds().Any()) //this is so we can remove mirror linked entities for the label contents that need to interact with this
                {
                    foreach (var textEntityGuid in ent.GetMirrorLinkedEntityIds())
                    {
                        // GetAllEntities is used here, while the top/bottom path searches only the
                        // non-container entities.
                        var rte = ent.ParentRegion.LabelEntities.GetAllEntities()
                                                .FirstOrDefault(le => le.ID.Equals(textEntityGuid)) as RichTextEntity;
                        if (rte != null)
                        {
                            rte.ParentZoneContainer.RemoveLabelEntity(rte);
                        }
                    }
                }

                retVal = true;
            }

            // now clone the lines we need for the height requested and add to the end.
            var lastLine = (RichTextEntity)zoneContainerEntity.LabelEntities.Last();
            double lineHeight = lastLine.Height;

            while (total < labelHeight)
            {
                // Lines are added in pairs, one above and one below, to keep the text centered. A
                // pair that would overflow stops the loop. Example: a height of 1.0 in, a total of
                // 0.5 in and 0.2 in lines gives 0.9 in, so a pair is added. The next pair would
                // reach 1.3 in, so the loop stops.
                if (total + (lineHeight * 2) > labelHeight)
                {
                    // too tall, don't do it (allow for some height - 1/32"?)
                    break;
                }

                // add a new line to the beginning (so it renders at the top when hitting the end of the label.)
                // check the data scheme to see if this thing has a UPC.  Only add lines at the beginning that do not
                // have a UPC.
                var DataScheme = zoneContainerEntity.ParentRegion.OwnerDesign.GetDataScheme((zoneContainerEntity.LabelEntities.First() as RichTextEntity).DataSchemeId);

                RichTextEntity textLine = zoneContainerEntity.CloneTextLine(lastLine);
                textLine.LineNumber = 0;

                // A top line is added only when the first line's data scheme is missing or has
                // fewer than two columns. The total still grows by two line heights, so the loop
                // always ends.
                if (DataScheme == null || DataScheme != null && DataScheme.Columns.Count() < 2)
                {
                    zoneContainerEntity.AddLabelEntity(textLine);
                }

                textLine = zoneContainerEntity.CloneTextLine(lastLine);

                zoneContainerEntity.AppendEntityToEnd(textLine);
                total += (lineHeight * 2);
                retVal = true;
            }

            zoneContainerEntity.RenumberLines();
            //this is so we can remove mirror linked entities for the label contents that need to interact with this
            if (zoneContainerEntity.ParentRegion != null && zoneContainerEntity.ParentRegion.HasMirrorLinkedEntities)
            {
                foreach (LabelContent labelContent in zoneContainerEntity.ParentRegion.LabelContents.Where(lc => zoneContainerEntity.ParentRegion.LabelContents.FindLabelEntity(zoneContainerEntity).Labels.Contains(lc.LabelNumber)))
                {
                    zoneContainerEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(labelContent);
                }
            }

            if (zoneContainerEntity.IsWiremarked)
            {
                // WIREMARKED entities need to know what the last line of ORIGINAL text is.
                RichTextEntity lastOriginalLine = (RichTextEntity)zoneContainerEntity.LabelEntities.FirstOrDefault(le => !((RichTextEntity)le).Value.IsEmpty);
                if (lastOriginalLine != null)
                {
                    zoneContainerEntity.LineNumberOfLastOriginalText = lastOriginalLine.LineNumber;
                }

                zoneContainerEntity.StartWireMark();
            }

            return retVal;
        }

        /// <summary>
        /// With Center alignment, this removes lines outside the first-to-last used range. A line
        /// whose number matches lineNumberToTreatAsNotEmpty is kept. Removal happens only after the
        /// scan, so the collection is not changed while it is being enumerated.
        /// </summary>
        private static bool DeleteBlankLinesForVerticalCenterAlignment(this ZoneContainerEntity zoneContainerEntity, int? lineNumberToTreatAsNotEmpty = null)
        {
            if (zoneContainerEntity.VerticalAlignment != VerticalAlignment.Center)
            {
                return false;
            }

            bool retVal = false;
            int firstUsedLine = zoneContainerEntity.GetFirstUsedLine();
            int lastUsedLine = zoneContainerEntity.GetLastUsedLine();

            // save the lines to a list first so we don't modify an enumeration currently being enumerated
            List<RichTextEntity> linesToRemove = new List<RichTextEntity>();
            foreach (RichTextEntity le in zoneContainerEntity.LabelEntities)
            {
                if (le.LineNumber < firstUsedLine || le.LineNumber > lastUsedLine)
                {
                    if (!lineNumberToTreatAsNotEmpty.HasValue || lineNumberToTreatAsNotEmpty.Value != le.LineNumber)
                    {
                        linesToRemove.Add(le);
                    }
                }
            }

            // now do the actual deletion
            foreach (RichTextEntity le in linesToRemove)
            {
                retVal = true;
                zoneContainerEntity.LabelEntities.Remove(le);
            }

            zoneContainerEntity.RenumberLines();

            return retVal;
        }

        #endregion
        #endregion

        #region Alignment

        /// <summary>
        /// Reorders lines in place so that used lines sit at the top (Top alignment or forced
        /// top-to-bottom) or unused lines come first (Bottom alignment). Center alignment leaves
        /// the order unchanged. The indexes assume that the used-line values are positions in the
        /// collection.
        /// </summary>
        internal static void MoveEntitiesForBottomAndTopAlignment(this ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            int lastUsedLine = zoneContainerEntity.GetLastUsedLine();
            int firstUsedLine = zoneContainerEntity.GetFirstUsedLine();
            int totalLines = zoneContainerEntity.LabelEntities.Count - 1;

            EntityCollection tempCollection = new EntityCollection();

            //if should remain top of image in e.g. Linemode; skip sorting, add empty before and shift the ones after
            if (alwaysHaveLinesTopToBottom)
            {
                //add lines before actual line
                for (int lineIndex = 0; lineIndex <= firstUsedLine - 1; lineIndex++)
                {
                    tempCollection.Add(zoneContainerEntity.LabelEntities[lineIndex]);
                }

                // add used and insert in front, so the lines are in the right order.
                for (int lineIndex = lastUsedLine; lineIndex >= firstUsedLine; lineIndex--)
                {
                    tempCollection.Insert(0, zoneContainerEntity.LabelEntities[lineIndex]);
                }
            }
            else
            {
                switch (zoneContainerEntity.VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        for (int lineIndex = 0; lineIndex <= firstUsedLine - 1; lineIndex++)
                        {
                            tempCollection.Add(zoneContainerEntity.LabelEntities[lineIndex]);
                        }

                        // add used and insert in front, so the lines are in the right order.
                        for (int lineIndex = lastUsedLine; lineIndex >= firstUsedLine; lineIndex--)
                        {
                            tempCollection.Insert(0, zoneContainerEntity.LabelEntities[lineIndex]);
                        }

                        break;
                    case VerticalAlignment.Bottom:
                        // add in used
                        for (int lineIndex = 0; lineIndex <= lastUsedLine; lineIndex++)
                        {
                            tempCollection.Add(zoneContainerEntity.LabelEntities[lineIndex]);
                        }

                        // add unused and insert in front, so the lines are in the right order.
                        for (int lineIndex = totalLines; lineIndex > lastUsedLine; lineIndex--)
                        {
                            tempCollection.Insert(0, zoneContainerEntity.LabelEntities[lineIndex]);
                        }

                        break;
                }
            }

            // reorder the original collection
            foreach (var tempEntity in tempCollection)
            {
                // Each entity is moved to its index in the temporary order. Entities not in the
                // temporary order end up after those moved.
                var idx = tempCollection.IndexOf(tempEntity);
                var ent = zoneContainerEntity.LabelEntities.FirstOrDefault(e => e.Equals(tempEntity));
                if (ent != null)
                {
                    var i = zoneContainerEntity.LabelEntities.IndexOf(ent);
                    zoneContainerEntity.LabelEntities.RemoveAt(i);
                    zoneContainerEntity.LabelEntities.Insert(idx, ent);
                }
            }

            zoneContainerEntity.RenumberLines();
        }

        #endregion
    }
}
