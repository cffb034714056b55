/*
 * Paints a label's zones (rectangles, rounded rectangles and circles) onto a DrawingContext. Each
 * zone's colour comes from the part's default related part, with the label's own colours as
 * fallback. In Print mode the zones are repeated once per column, each copy shifted right.
 * IsSelfLamWrapPart must be assigned before any rectangular zone is drawn, because Render calls it
 * without a null check.
 */
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using PE.LabelProperties;
using PE.Renderers;
using PE.LabelEditor.Mobile.ExtensionMethods;
using System;
using System.Drawing;
using System.Linq;
using Microsoft.Maui.Devices;
using CymeNia.LabelPartsDB;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using SolidColorBrush = PE.Renderers.SolidColorBrush;

namespace PE.LabelEditor.Mobile.Renderers
{
    public class LabelRenderer
    {
        public static Color UnprintableHashLineColor { get; set; }
        public static Func<LabelPartInfo, bool> IsSelfLamWrapPart;

        public void Render(DrawingContext dc, Label label, DrawMode drawMode, double? height = null, double? width = null)
        {
            // Draw modes other than Design, Preview and Print produce nothing.
            if (drawMode != DrawMode.Design && drawMode != DrawMode.Preview && drawMode != DrawMode.Print) return;

            var partInfo = label.EditorSurfaceProperties.PartInfo;
            // Print draws ColumnsPerSheet copies of the zones; the other modes draw one.
            var labelWideningFactor = drawMode == DrawMode.Print ? partInfo.ColumnsPerSheet : 1;

            var labelBounds = label.GetBoundsInDots();
            height ??= labelBounds.Height;
            width ??= labelBounds.Width;
            // Height and width default to the label's bounds, then go from screen dots to inches
            // and on to drawing dots.
            height = ((double)height).ScreenDotsToInches(true).InchesToDots();
            width = ((double)width).ScreenDotsToInches(true).InchesToDots();

            bool printableSet = false;
            RelatedPart relatedPart = null;
            // The related part is the one whose YNumber equals DefaultYNumber. With none, every
            // zone uses LabelColor. printableSet holds only if that part defines per-zone colours.
            if (partInfo.DefaultYNumber != null)
                relatedPart = partInfo.RelatedParts.FirstOrDefault(rp => string.Equals(rp.YNumber, partInfo.DefaultYNumber));
            if (relatedPart != null)
                printableSet = (relatedPart.ZoneColors.Any());
            for (int j = 0; j < labelWideningFactor; j++)
            {
                foreach (var zoneItem in label.Zones)
                 {
                    var zoneColor = label.LabelColor;

                    if (relatedPart != null)
                    {
                        // A printable zone uses its own zone colour, then the related part's
                        // colour, then LabelColor. A nonprintable zone uses its own zone colour,
                        // then UnprintableColor.
                        if (zoneItem.Type == ZoneType.Printable)
                        {
                            if (printableSet && relatedPart.ZoneColors.ContainsKey(zoneItem.Id))
                                zoneColor = relatedPart.ZoneColors[zoneItem.Id].Color;
                            else
                                zoneColor = relatedPart.Color?.Color ?? label.LabelColor;
                        }
                        else
                        {
                            if (printableSet && relatedPart.ZoneColors.ContainsKey(zoneItem.Id))
                                zoneColor = relatedPart.ZoneColors[zoneItem.Id].Color;
                            else
                                zoneColor = label.UnprintableColor;
                        }
                    }

                    var zoneBrush = new SolidColorBrush(zoneColor);
                    // Every zone is outlined with a 0.25-wide pen in the unprintable colour.
                    var hashPen = new Pen(new SolidColorBrush(label.UnprintableColor), .25);

                    var zoneRectangle = zoneItem.BoundsRect;
                    // On iOS each side moves in by 0.1, so width and height each shrink by 0.2.
                    if (DeviceInfo.Platform == DevicePlatform.iOS) zoneRectangle.Inflate(-0.1f, -0.1f);

                    // For example, width 600 over 3 columns puts the copies at offsets 0, 200 and
                    // 400.
                    zoneRectangle.Offset(j * (float)(double)width / labelWideningFactor, 0);

                    switch (zoneItem.LabelZoneInfo?.Shape ?? ZoneShape.Rectangle)
                    {
                        case ZoneShape.Rectangle:
                            // For self-laminating wrap parts wider than the printable width, an
                            // unprintable band is drawn first so the zone paints over any overlap.
                            // Above MaxWidth the band runs from the top of the label down to the
                            // zone; otherwise it runs from the zone's top down to the height.
                            if (IsSelfLamWrapPart(partInfo) && partInfo.PrinterLength?.PrintableWidth > 0 && partInfo.Width > partInfo.PrinterLength?.PrintableWidth)
                            {
                                if (partInfo.Width > partInfo.PrinterLength.MaxWidth.PartDimensionInTenThousandths())
                                {
                                    dc.DrawRectangle(new SolidColorBrush(label.UnprintableColor), null,
                                    new RectangleF(zoneRectangle.X, 0, zoneRectangle.Width, zoneRectangle.Y));
                                }
                                else
                                {
                                    dc.DrawRectangle(new SolidColorBrush(label.UnprintableColor), null,
                                    new RectangleF(zoneRectangle.X, zoneRectangle.Y,
                                        zoneRectangle.Width, (float)(double)height - zoneRectangle.Y));
                                }
                            }
                            dc.DrawRectangle(zoneBrush, hashPen, zoneRectangle);
                            // Hash lines are drawn only on nonprintable rectangular zones, only
                            // when the label asks for them and the related part has per-zone
                            // colours.
                            if(label.DrawHashLinesOnUnprintableZones && printableSet && zoneItem.Type == ZoneType.Nonprintable)
                            {
                                // The average of R, G and B picks a contrasting colour.
                                // (200,200,200) averages 200, so the lines use UnprintableColor;
                                // (50,60,70) averages 60, so they are white.
                                Color hashColor = (zoneBrush.Color.R + zoneBrush.Color.G + zoneBrush.Color.B) / 3.0 > 128 ? label.UnprintableColor : Color.FromArgb(255, 255, 255, 255);
                                var hashLinePen = new Pen(new SolidColorBrush(hashColor), .25);
                                HashRectangle(dc, zoneRectangle, hashLinePen);
                            }
                                
                            break;
                        case ZoneShape.RoundedRectangle:
                            // The corner radius is converted from part units to inches and then
                            // scaled by the standard DPI on each axis.
                            var cornerRadiusX = zoneItem.LabelZoneInfo.CornerRadius.PartDimensionInInches() * RasterizedDrawingContext.StandardDpiX;
                            var cornerRadiusY = zoneItem.LabelZoneInfo.CornerRadius.PartDimensionInInches() * RasterizedDrawingContext.StandardDpiY;

                            dc.DrawRoundedRectangle(zoneBrush, hashPen, zoneRectangle, cornerRadiusX, cornerRadiusY);
                            break;
                        case ZoneShape.Circle:
                            // Landscape output swaps width and height for the radii.
                            double radiusX = label.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape
                                ? zoneItem.LabelZoneInfo.Height.PartDimensionInInches() * RasterizedDrawingContext.StandardDpiX / 2
                                : zoneItem.LabelZoneInfo.Width.PartDimensionInInches() * RasterizedDrawingContext.StandardDpiX / 2;
                            double radiusY = label.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape
                                ? zoneItem.LabelZoneInfo.Width.PartDimensionInInches() * RasterizedDrawingContext.StandardDpiY / 2
                                : zoneItem.LabelZoneInfo.Height.PartDimensionInInches() * RasterizedDrawingContext.StandardDpiY / 2;

                            // Both radii shrink by 2 dots, and the centre follows from the zone's
                            // top-left corner. For example, a 100-dot-wide zone gets radius 48 and
                            // centre X+48.
                            radiusX -= 2;
                            radiusY -= 2;
                            var centerX = zoneRectangle.X + radiusX;
                            var centerY = zoneRectangle.Y + radiusY;

                            dc.DrawEllipse(zoneBrush, hashPen, new PointF((float)centerX, (float)centerY), radiusX, radiusY);
                            break;
                        default:
                            // Reached only when LabelZoneInfo exists, since a null one is treated
                            // as a rectangle. The zone is logged and not drawn.
                            ProxyLogger.Instance.Warn(GetType(), $"Unsupported zone shape {zoneItem.LabelZoneInfo.Shape} passed to label renderer.");
                            break;
                    }
                }
            }           
        }

        private static void HashRectangle(DrawingContext dc, RectangleF bounds, Pen hashPen)
        {
            dc.PushClip(new RectangleGeometry(bounds));
            // Starting at Left minus Height lets the lines that enter from the left edge still
            // cover the bottom-left corner. For example, Left 0, width 50 and height 20 give
            // starts at -20, -10, 0 and so on up to 40.
            for (int i = (int)(bounds.Left - bounds.Height); i < bounds.Right; i += 10)
            {
                dc.DrawLine(hashPen, new PointF(i, bounds.Top), new PointF(i + bounds.Height, bounds.Bottom));
            }
            dc.Pop();
        }
    }
}
