namespace CymeNia.UDF
{
    /// <summary>
    /// This class calculates the vertical and horizontal location of a label within its sheet. Based on the LM code
    /// but with an increased scope.
    /// </summary>
    public static class LabelLocation
    {
        /// <summary>
        /// Determines the vertical and horizontal position of a label within the sheet.
        /// </summary>
        /// <param name="horzLabelPos"></param>
        /// <param name="vertLabelPos"></param>
        /// <param name="currentLabelNum"></param>
        /// <param name="across"></param>
        /// <param name="down"></param>
        /// <param name="direction"></param>
        public static void GetLabelLocation(out int horzLabelPos, out int vertLabelPos, int currentLabelNum
                                            , int across, int down
                                            , LabelProcessingDirection direction)
        {
            // Convenience overload that fixes the start corner at top left, so only the fill
            // direction varies.
            GetLabelLocation(out horzLabelPos, out vertLabelPos, currentLabelNum
                                            , across, down
                                            , StartLabelPos.TopLeft
                                            , direction);
        }

        /// <summary>
        /// Determines the vertical and horizontal position of a label within the sheet.
        /// </summary>
        /// <param name="horzLabelPos"></param>
        /// <param name="vertLabelPos"></param>
        /// <param name="currentLabelNum"></param>
        /// <param name="across"></param>
        /// <param name="down"></param>
        /// <param name="startLabelPos"></param>
        /// <param name="direction"></param>
        public static void GetLabelLocation(out int horzLabelPos, out int vertLabelPos, int currentLabelNum
                                            , int across, int down
                                            , StartLabelPos startLabelPos
                                            , LabelProcessingDirection direction)
        {
            // Both outputs start at zero so a 1x1 sheet, or an axis with a single label, always
            // resolves to position 0 on that axis.
            horzLabelPos = 0;
            vertLabelPos = 0;

            //Determine horizontal and vertical label positions
            if ((across > 1) && (down > 1))
            {
                //All labels processed vertical first, then over based on where we start
                if (direction == LabelProcessingDirection.Vertical)
                {
                    // Counting from a bottom corner mirrors the row, e.g. down=4, label 1 gives 4
                    // - 1 - 1 = 2.
                    if (startLabelPos == StartLabelPos.BottomLeft || startLabelPos == StartLabelPos.BottomRight)
                    {
                        // Label numbers are 0 based here; down=3, label 4 gives row 3 - 1 - 1 = 1.
                        vertLabelPos = down - (currentLabelNum % down) - 1;
                    }
                    else
                    {
                        vertLabelPos = (currentLabelNum % down);
                    }

                    if (startLabelPos == StartLabelPos.TopRight || startLabelPos == StartLabelPos.BottomRight)
                    {
                        // Column is the number of full columns already filled, mirrored from the
                        // right edge; across=3, down=2, label 5 gives 3 - 2 - 1 = 0.
                        horzLabelPos = across - (currentLabelNum / down) - 1;
                    }
                    else
                    {
                        // Labels are not reduced modulo the page size here, so callers pass a
                        // number within one page or the column runs past across.
                        horzLabelPos = (currentLabelNum / down);
                    }
                }
                //All labels processed horizontal first, then down based on where we start
                else
                {
                    if (startLabelPos == StartLabelPos.TopRight || startLabelPos == StartLabelPos.BottomRight)
                    {
                        // across=4, label 6 mirrored from the right gives 4 - 2 - 1 = 1.
                        horzLabelPos = across - (currentLabelNum % across) - 1;
                    }
                    else
                    {
                        horzLabelPos = (currentLabelNum % across);
                    }

                    if (startLabelPos == StartLabelPos.BottomLeft || startLabelPos == StartLabelPos.BottomRight)
                    {
                        // Row counted from the bottom; across=3, down=2, label 4 gives 2 - 1 - 1 =
                        // 0.
                        vertLabelPos = down - currentLabelNum / across - 1;
                    }
                    else
                    {
                        vertLabelPos = (currentLabelNum / across);
                    }
                }
            }
            else if (across > 1)
            {
                // A single row uses the label number directly as the column, so it only stays in
                // range when the number is below across.
                if (startLabelPos == StartLabelPos.TopRight || startLabelPos == StartLabelPos.BottomRight)
                {
                    horzLabelPos = across - currentLabelNum - 1;
                }
                else
                {
                    horzLabelPos = currentLabelNum;
                }
            }
            else if (down > 1)
            {
                // A single column mirrors from the bottom for either bottom corner; down=5, label
                // 0 gives row 4.
                if (startLabelPos == StartLabelPos.BottomLeft || startLabelPos == StartLabelPos.BottomRight)
                {
                    vertLabelPos = down - currentLabelNum - 1;
                }
                else
                {
                    vertLabelPos = currentLabelNum;
                }
            }
        }
        
        /// <summary>
        /// Calculates the 1 based label number.
        /// </summary>
        /// <param name="horzLabelPos"></param>
        /// <param name="vertLabelPos"></param>
        /// <param name="across"></param>
        /// <param name="down"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static int GetLabelNbr(int horzLabelPos, int vertLabelPos, int across, int down, LabelProcessingDirection direction)
        {
            // Same as the full overload with the top left start, so no axis is mirrored.
            return GetLabelNbr(horzLabelPos, vertLabelPos, across, down, StartLabelPos.TopLeft, direction);
        }

        /// <summary>
        /// Calculates the 1 based label number.
        /// </summary>
        /// <param name="horzLabelPos"></param>
        /// <param name="vertLabelPos"></param>
        /// <param name="across"></param>
        /// <param name="down"></param>
        /// <param name="startLabelPos"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static int GetLabelNbr(int horzLabelPos, int vertLabelPos, 
            int across, int down, 
            StartLabelPos startLabelPos, 
            LabelProcessingDirection direction)
        {
            // Inverse of GetLabelLocation: mirror back to top-left coordinates, then flatten in
            // fill order, giving a 0 based number despite the summary.
            int retVal = 0;
            int newHorz = horzLabelPos;
            int newVert = vertLabelPos;

            //Use same formula to calculates the 1 based label number.
            if (direction == LabelProcessingDirection.Vertical)
            {
                if(startLabelPos == StartLabelPos.BottomLeft || startLabelPos == StartLabelPos.BottomRight)
                {
                    newVert = (down - vertLabelPos - 1);
                }

                if (startLabelPos == StartLabelPos.TopRight || startLabelPos == StartLabelPos.BottomRight)
                {
                    newHorz = across - horzLabelPos - 1;
                }

                // Vertical fill counts down a column first; across=3, down=2, column 2 row 1 gives
                // 2 * 2 + 1 = 5.
                retVal = (newHorz * down) + newVert;
            }
            else
            {
                if (startLabelPos == StartLabelPos.TopRight || startLabelPos == StartLabelPos.BottomRight)
                {
                    newHorz = (across - horzLabelPos - 1);
                }

                if (startLabelPos == StartLabelPos.BottomLeft || startLabelPos == StartLabelPos.BottomRight)
                {
                    newVert = down - vertLabelPos - 1;
                }

                // Horizontal fill counts along a row first; across=3, row 1 column 2 gives 1 * 3 +
                // 2 = 5.
                retVal = (newVert * across) + newHorz;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the normalized label number. If the direction is Horizontal, then we just use the real number. Otherwise we 
        /// need to adjust it based on the layout of the printer.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="direction"></param>
        /// <param name="labelNbr"></param>
        /// <param name="overrideVerticalLabelsPerPage"></param>
        ///  <param name="startingLabelNbr"></param>
        /// <returns></returns>
        public static int GetNormalizedLabelNumber(Region region, 
            LabelProcessingDirection direction, 
            int labelNbr,
            int overrideVerticalLabelsPerPage, 
            int startingLabelNbr)
        {
            // Top left start overload; with vertical fill and no override this takes the
            // starting-label path below.
            return GetNormalizedLabelNumber(region, direction, StartLabelPos.TopLeft, labelNbr,
                overrideVerticalLabelsPerPage, startingLabelNbr);
        }

        /// <summary>
        /// Gets the normalized label number. If the direction is Horizontal, and we start in the top left, then we just use the real number. 
        /// Otherwise we need to adjust it based on the layout of the printer.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="direction"></param>
        /// <param name="startLabelPos"></param>
        /// <param name="labelNbr"></param>
        /// <param name="overrideVerticalLabelsPerPage"></param>
        ///  <param name="startingLabelNbr"></param>
        /// <returns></returns>
        public static int GetNormalizedLabelNumber(Region region, LabelProcessingDirection direction, 
            StartLabelPos startLabelPos,
            int labelNbr, int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            //If we are advancing vertical first and we start in the top left, 
            //the normalized label number is calculated relative to the starting label number
            if (direction == LabelProcessingDirection.Vertical && startLabelPos == StartLabelPos.TopLeft)
            {
                //Determine the virtual 1-based position of this label 
                //vertical goes from top to bottom, horizontal goes from left to right

                int vertQty = region.PageProperties.VerticalQty;
                // HorizontalQty is a divisor below, so a zero value throws DivideByZeroException.
                int horzQty = region.PageProperties.HorizontalQty;

                // An override of 0 or 1 is ignored and the page VerticalQty is kept.
                if (overrideVerticalLabelsPerPage > 1)
                {
                    vertQty = overrideVerticalLabelsPerPage;
                }

                //Determine the virtual horizontal and vertical 
                //position of the starting/first valid label number
                int baseHorz = startingLabelNbr / horzQty;
                // Column of the starting label within its row, used to shift every later label's
                // column.
                int horzRemainder = startingLabelNbr % horzQty;

                //difference between current and first/starting label
                int diff = labelNbr - startingLabelNbr;

                //which down row is the label falling into?
                int downwardCycle = diff / vertQty;

                //based on where the script lands and the down row it falls into, 
                //calculate the new virtual horizontal position of the label
                int newHorz = (horzRemainder + downwardCycle) / horzQty;

                //calculate the new virtual vertical position of the label
                //baseVert = (virt starting/first labelHorz position + the new virt horizontal position) * 
                //          number of labels from page top to page bottom on a page for that horiz
                //          column (VertQty)
                int newVert = (baseHorz + ((vertQty) * newHorz)) + (diff % vertQty);

                //recalculate the new horizontal position within a given down row
                int newHorz2 = (horzRemainder + downwardCycle) % horzQty;

                //identify the new normalized label number
                return ((region.PageProperties.HorizontalQty * newVert) + newHorz2);  
            }
            else //all other combinations of direction and start label needs to be normalized
            {
                // Offset stays 0 when the run starts at label 0, so no vertical shift applies.
                int offset = 0;

                //If starting label number is greater than 0, we may have to adjust the offset
                if(startingLabelNbr != 0)
                {
                    // Row shift taken from where the starting label lands on one vertical cycle;
                    // it is added back to the row after locating the label.
                    offset = GetVerticalAdjustment(region, direction, startLabelPos,
                            overrideVerticalLabelsPerPage, startingLabelNbr);
                }

                //Ignore this if direction and start label position will already conform to normalized ordering
                if (!(direction == LabelProcessingDirection.Vertical && startLabelPos == StartLabelPos.TopLeft)
                    || overrideVerticalLabelsPerPage > 1)
                {
                    //Determine the virtual 1-based position of this label 
                    //vertical goes from top to bottom, horizontal goes from left to right
                    int vertQty = region.PageProperties.VerticalQty;
                    // LabelsPerPage is a modulo divisor below, so a page with no labels throws.
                    int labelsPerPage = region.PageProperties.LabelsPerPage;

                    if (overrideVerticalLabelsPerPage > 1)
                    {
                        vertQty = overrideVerticalLabelsPerPage;
                        // With an override the page is treated as override rows by HorizontalQty
                        // columns; 3 columns with override 4 gives 12 labels.
                        labelsPerPage = vertQty * region.PageProperties.HorizontalQty;
                    }

                    int horzLabelPos, vertLabelPos;
                    // Location is computed within one page, then whole pages are added back on the
                    // return line.
                    GetLabelLocation(out horzLabelPos, out vertLabelPos, (labelNbr - offset) % labelsPerPage, region.PageProperties.HorizontalQty, vertQty, 
                                        startLabelPos, direction);
                    // Restores the row shift removed from the label number before locating it.
                    vertLabelPos += offset;

                    //For conversion, start label position is normalized to be top left and direction is normalized to be horizontal
                    int newNbr = GetLabelNbr(horzLabelPos, vertLabelPos, region.PageProperties.HorizontalQty, vertQty, StartLabelPos.TopLeft, 
                                                LabelProcessingDirection.Horizontal);

                    // Keeps the page index of the real number and swaps in the normalized
                    // position; 12 per page, label 27 with offset 0 keeps 24 and adds the position
                    // of 3.
                    return (((labelNbr - offset)/labelsPerPage) * labelsPerPage) + newNbr;
                }

                // Only reached for vertical fill from top left with no override, where the number
                // is already in normalized order.
                return labelNbr;
            }
        }
        /// <summary>
        /// Gets the label number from a normalized number. If the direction is Horizontal, then we just use the real number. Otherwise we 
        /// need to re-adjust it back to the real layout of the printer.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="direction"></param>
        /// <param name="labelNbr"></param>
        /// <param name="overrideVerticalLabelsPerPage"></param>
        /// <returns></returns>
        public static int GetLabelNumberFromNormalized(Region region, 
            LabelProcessingDirection direction, int labelNbr, int overrideVerticalLabelsPerPage)
        {
            return GetLabelNumberFromNormalized(region, direction, StartLabelPos.TopLeft, labelNbr,
                overrideVerticalLabelsPerPage);
        }

        /// <summary>
        /// Gets the label number from a normalized number. If the direction is Horizontal, and we start in the top left, then we just use the real number. 
        /// Otherwise we need to re-adjust it back to the real layout of the printer.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="direction"></param>
        /// <param name="startLabelPos"></param>
        /// <param name="labelNbr"></param>
        /// <param name="overrideVerticalLabelsPerPage"></param>
        /// <returns></returns>
        public static int GetLabelNumberFromNormalized(Region region, 
            LabelProcessingDirection direction, StartLabelPos startLabelPos,
            int labelNbr, int overrideVerticalLabelsPerPage)
        {
            // Vertical fill from top left with no override returns the number unchanged.
            int retVal = labelNbr;

            //If processing is vertical or we start at the bottom label, normalization must be handled
            //Otherwise, normalized label number is the same as the calculated label number
            if (!(direction == LabelProcessingDirection.Vertical && startLabelPos == StartLabelPos.TopLeft)
                || overrideVerticalLabelsPerPage > 1)
            {
                //Determine the virtual position of this label 
                //vertical goes from top to bottom, horizontal goes from left to right
                int vertQty = region.PageProperties.VerticalQty;
                // Zero labels per page makes the modulo below throw.
                int labelsPerPage = region.PageProperties.LabelsPerPage;

                if (overrideVerticalLabelsPerPage > 1)
                {
                    vertQty = overrideVerticalLabelsPerPage;
                    labelsPerPage = vertQty * region.PageProperties.HorizontalQty;
                }

                int horzLabelPos, vertLabelPos;
                // Reverse direction: a normalized number is read as top-left horizontal, then
                // renumbered in the real corner and direction.
                GetLabelLocation(out horzLabelPos, out vertLabelPos, labelNbr % labelsPerPage, region.PageProperties.HorizontalQty, vertQty, StartLabelPos.TopLeft, LabelProcessingDirection.Horizontal);
 
                // No starting-label offset is applied, so this only inverts
                // GetNormalizedLabelNumber when that ran with a starting label of 0.
                int normLabelPos = GetLabelNbr(horzLabelPos, vertLabelPos, region.PageProperties.HorizontalQty, vertQty, startLabelPos, direction);
                // Whole pages pass through unchanged; only the position within the page is
                // remapped.
                retVal = ((labelNbr / labelsPerPage) * labelsPerPage) + (normLabelPos);
            }

            return retVal;
        }

        /// <summary>
        /// Calculates the adjustment required where there is a vertical override
        /// </summary>
        /// <param name="region"></param>
        /// <param name="direction"></param>
        /// <param name="startLabelPos"></param>
        /// <param name="overrideVerticalLabelsPerPage"></param>
        ///  <param name="startingLabelNbr"></param>
        /// <returns></returns>
        private static int GetVerticalAdjustment(Region region, LabelProcessingDirection direction, 
            StartLabelPos startLabelPos, int overrideVerticalLabelsPerPage, int startingLabelNbr)
        {
            // Only vertical fill with an override needs a row shift; otherwise return 0.
            if(direction == LabelProcessingDirection.Vertical && overrideVerticalLabelsPerPage > 1)
            {
               //See where the starting label number lands on one cycle -- we need to shift it down
               int vertOffset = startingLabelNbr % (region.PageProperties.HorizontalQty * overrideVerticalLabelsPerPage);
               // Passing 0 as the starting label keeps this nested call from coming back into this
               // method.
               int newRow = GetNormalizedLabelNumber(region, direction, startLabelPos, vertOffset, overrideVerticalLabelsPerPage, 0);
               // Integer division turns the normalized position into a row index; 3 columns,
               // position 7 gives row 2.
               return (newRow / region.PageProperties.HorizontalQty);
            }

            return 0;
        }
    }
}
