using System.Drawing;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;

namespace PE.LabelEditor.Mobile
{
    /// <summary>
    /// Tool which represents a part or a zone
    /// </summary>
    public class ZoneItem
    {
        /// <summary>
        /// Gets or sets bounds rectangle
        /// </summary>
        public RectangleF BoundsRect { get; set; }

        /// <summary>
        /// Gets bounds rectangle in inches
        /// </summary>
        public RectangleF BoundsRectInInches => BoundsRect.DotsToInches();

        /// <summary>
        /// Gets or sets zone type
        /// </summary>
        public ZoneType Type { get; set; }

        /// <summary>
        /// Gets or sets id of zone
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets height
        /// </summary>
        public double Height => BoundsRect.Height;

        /// <summary>
        /// Gets width
        /// </summary>
        public double Width => BoundsRect.Width;

        /// <summary>
        /// Gets zone info
        /// </summary>
        public LabelZoneInfo LabelZoneInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ZoneItem" /> class.
        /// </summary>
        /// <param name="info">Label Zone info</param>
        /// <param name="partInfo">Label part info</param>
        /// <param name="isLayoutAcrossZones">Whether the layout spans across zones</param>
        public ZoneItem(LabelZoneInfo info, LabelPartInfo partInfo, bool isLayoutAcrossZones = false)
        {
            UpdateFromLabelZoneInfo(info, partInfo, isLayoutAcrossZones);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ZoneItem" /> class.
        /// </summary>
        /// <param name="partInfo">Label part info</param>
        public ZoneItem(LabelPartInfo partInfo)
        {
            UpdateFromPartInfo(partInfo);
        }

        public void UpdateFromLabelZoneInfo(LabelZoneInfo info, LabelPartInfo partInfo, bool isLayoutAcrossZones = false)
        {
            LabelZoneInfo = info;

            // In portrait the printable width is used in place of the zone width, capped back to
            // the zone width once adjusted.
            LabelPosition position = new LabelPosition
            {
                offsetY = info.OffsetY,
                offsetX = info.OffsetX,
                width = partInfo.OutputOrientation == LabelOutputOrientation.Portrait ? partInfo.PrintableWidth : info.Width,
                height = info.Height,
            };

            partInfo.AdjustLabelPosition(ref position);

            position.width = Math.Min(info.Width, position.width);

            RectangleF bounds = new RectangleF
            {
                Y = (float)position.offsetY,
                X = (float)position.offsetX,
                Width = (float)position.width,
                Height = (float)position.height,
            };

            if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                if (isLayoutAcrossZones)
                {
                    // so rotate left (anticlock wise) and add height to get to correct bounds in landscape mode            
                    var transform = new RotateTransform(-90, 0, 0);

                    // Across zones the bounds are turned -90° and moved down by the width.
                    // Otherwise they are turned +90° and moved right by the part height.
                    bounds = transform.TransformBounds(bounds);
                    if (info.Name.StartsWith("TB_PRINTABLE_ZONE_"))
                    {
                        // This one is weird so only for the printable zone.  Don't understand why the width has to move right
                        bounds.Y += (float)position.width + position.offsetX;
                    }
                    else
                    {
                        bounds.Y += (float)position.width;
                    }

                }
                else
                {
                    var transform = new RotateTransform(90, 0, 0);

                    bounds = transform.TransformBounds(bounds);
                    bounds.X += partInfo.Height;
                }
            }

            // Each value is converted with InchesToDots and divided by 10000, then rounded to
            // whole units.
            bounds.Y = bounds.Y.InchesToDots() / 10000.0f;
            bounds.X = bounds.X.InchesToDots() / 10000.0f;
            bounds.Width = bounds.Width.InchesToDots() / 10000.0f;
            bounds.Height = bounds.Height.InchesToDots() / 10000.0f;

            bounds.X = bounds.X.Round();
            bounds.Y = bounds.Y.Round();
            bounds.Width = bounds.Width.Round();
            bounds.Height = bounds.Height.Round();

            BoundsRect = bounds;

            Type = info.ZoneType;
            Id = info.Id;
        }

        /// <summary>
        /// Updates tool from label part info
        /// </summary>
        /// <param name="partInfo">Label part info</param>
        public void UpdateFromPartInfo(LabelPartInfo partInfo)
        {
            // The full part height is used when no override height is given.
            UpdateFromPartInfo(partInfo, overrideHeight: partInfo.Height);
        }

        public void UpdateFromPartInfo(LabelPartInfo partInfo, int overrideHeight)
        {
            int width = partInfo.PrintableWidth;
            // Whatever the part width exceeds the printable width by becomes the starting X
            // offset, which covers bleed or on-offsets.
            int datumOffsetX = partInfo.Width - width;
            int datumOffsetY = 0;

            bool hasBleedOrOnOrOffset = datumOffsetX > 0; // For in portrait, must handle landscape below

            // The offsets are only adjusted when printer length data exists. Otherwise the raw
            // part values are used.
            if (partInfo.PrinterLength != null)
            {
                if (partInfo.IsContinuous)
                {
                    // OutputOrientation is only for the preprinted continuous.  Non Continuous is always destack and portrait
                    var locationOfFirstDotFromDatumEdge = partInfo.PrinterLength.LocationOfFirstDotFromDatumEdge;

                    if (partInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                    {
                        if (locationOfFirstDotFromDatumEdge > 0)
                        {
                            if (datumOffsetX == 0)
                            {
                                width -= (int)locationOfFirstDotFromDatumEdge;
                            }
                            datumOffsetX = 0;   //Remove the bleed because it is handled by as a preprint offset.
                        }
                        else
                        {
                            width -= datumOffsetX;

                            // This is special just for preprinted and must be on left edge.  So doubling the bleed to fit on left edge (not for others because of location on, etc)
                            if (hasBleedOrOnOrOffset && partInfo.PrinterLength.LocationOfFirstDotFromDatumEdge == 0)
                                datumOffsetX += datumOffsetX;                           
                        }
                    }
                    else if (datumOffsetX == 0)
                    {
                        datumOffsetX = (int)locationOfFirstDotFromDatumEdge;
                        width -= (int)locationOfFirstDotFromDatumEdge;  // This not quite right for landscape.  it doesn't need the -1 compensation because it doesn't have the bleed.  Need both
                    }
                    else if (hasBleedOrOnOrOffset && partInfo.PrinterLength.LocationOfFirstDotFromDatumEdge == 0)
                    {
                        // This is not handled by anything.  It is big bleed or on.  we are faking doubling the bleed setting (datumOffsetX) because we need to fill the gap past to datum
                        datumOffsetX += datumOffsetX;
                        width -= datumOffsetX;
                    }
                }
                else
                {

                    if (partInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                    {
                        if (datumOffsetX == 0)
                        {
                            datumOffsetX = partInfo.PrinterLength.NonContinuousOffsetX;
                            width -= datumOffsetX;
                        }
                        else if (hasBleedOrOnOrOffset)
                        {
                            datumOffsetX = 0;   //This time and it must be on top because it is not continuous so don't offset it (PDF Printing is only other use to float to the top
                        }

                    }
                    else
                    {
                        if (datumOffsetX == 0)
                        {
                            width -= partInfo.PrinterLength.NonContinuousOffsetX;
                        }
                    }

                    datumOffsetY = partInfo.PrinterLength.NonContinuousOffsetY; ;
                    // For non-continuous parts the height shrinks by the Y offset.
                    overrideHeight -= datumOffsetY;
                }
            }

            RectangleF bounds = new RectangleF
            {
                Y = datumOffsetY,
                X = datumOffsetX,
                Width = width,
                Height = overrideHeight,
            };

            // Landscape swaps the axes: X and Y offsets trade places, and so do height and width.
            if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                bounds.Y = datumOffsetX;
                bounds.X = datumOffsetY;

                bounds.Width = overrideHeight;
                bounds.Height = width;
            }

            bounds.Y = bounds.Y.InchesToDots() / 10000.0f;
            bounds.X = bounds.X.InchesToDots() / 10000.0f;
            bounds.Width = bounds.Width.InchesToDots() / 10000.0f;
            bounds.Height = bounds.Height.InchesToDots() / 10000.0f;

            BoundsRect = bounds;

            // Part bounds carry no zone ID.
            Id = Guid.Empty;
        }
    }

}
