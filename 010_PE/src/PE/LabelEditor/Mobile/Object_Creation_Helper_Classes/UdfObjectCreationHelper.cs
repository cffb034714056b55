/*
 * Builds the UDF objects the mobile editor places on a label: a new design with one region from a
 * label part, and rectangle, poly-polyline, barcode, SVG group, image and rich-text entities
 * inside a region. Most entity factories follow the same order: create the entity in the region,
 * apply the DefaultProperties, then override a few properties. Overrides that come after Apply
 * take precedence over the defaults. Image creation reads a whole file into memory and hands the
 * bytes to the byte-array overload. Every method shown is static and no state is kept between
 * calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

using ImageProcessing;
using PE.LabelProperties;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Utility_Classes;
using Region = CymeNia.UDF.Region;
using Color = System.Drawing.Color;

namespace PE.LabelEditor.Mobile.Object_Creation_Helper_Classes
{
    public class UdfObjectCreationHelper
    {
        private const double _defaultFontSize = 10.0;

        public static Design CreateNewDesign(CymeNia.LabelPartsDB.LabelPartInfo labelPart, string backgroundImage)
        {
            var design = new Design();
            // The region is added first because the loop below fills Regions[0] with one label
            // content per column. For example, ColumnsPerSheet 3 creates contents 0, 1 and 2, and
            // 0 creates none.
            design.Regions.Add(CreateRegion(design, labelPart, backgroundImage));

            for (int i = 0; i < labelPart.ColumnsPerSheet; i++)
            {
                design.Regions[0].LabelContents.CreateLabelContent(i);
            }

            return design;
        }

        internal static Region CreateRegion(Design parentDesign, CymeNia.LabelPartsDB.LabelPartInfo labelPart, string backgroundImage)
        {
            var region = labelPart.CreateRegion(parentDesign);
            // The background goes onto a clone stored in TemplateRegions, not onto the returned
            // region. A null, empty or missing path adds no template at all.
            if (!String.IsNullOrEmpty(backgroundImage) && File.Exists(backgroundImage))
            {
                //go to client's templates
                var backgroundTemplate = region.Clone(false);
                parentDesign.TemplateRegions.Add(backgroundTemplate);
                UdfObjectOperations.AddBackgroundImageToTemplate(backgroundTemplate, backgroundImage);
            }
            return region;
        }

        internal static RectangleEntity CreateRectangleEntity(Region region, DefaultProperties defaultProperties, RectangleF entityBoundsInInches)
        {
            var rectangleEntity = (RectangleEntity)MakeCoreEntities.CreateRectangle(region, entityBoundsInInches);
            defaultProperties.Apply(rectangleEntity);
            // Set after Apply, so the fill matches whatever ForeColor the defaults gave the
            // rectangle.
            rectangleEntity.BackColor = rectangleEntity.ForeColor;
            return rectangleEntity;
        }

        internal static PolyPolyLineEntity CreatePolyPolyLineEntity(Region region, DefaultProperties defaultProperties, RectangleF entityBoundsInInches, PolyLine polyLine)
        {
            var polyPolyLine = (PolyPolyLineEntity)MakeCoreEntities.CreatePolyPolyLineEntity(region, entityBoundsInInches, polyLine);
            defaultProperties.Apply(polyPolyLine);
            // As with rectangles, the fill copies the foreground colour after the defaults have
            // been applied.
            polyPolyLine.BackColor = polyPolyLine.ForeColor;
            return polyPolyLine;
        }

        internal static BarcodeEntity CreateBarcodeEntity(Region region, DefaultProperties defaultProperties, RectangleF entityBoundsInInches)
        {
            var barcodeEntity = (BarcodeEntity)MakeCoreEntities.CreateBarcode(region, entityBoundsInInches);
            defaultProperties.Apply(barcodeEntity);
            // The barcode text is forced to plain 10-point, converted to screen dots, whatever
            // font the defaults set.
            barcodeEntity.Font.Bold = false;
            barcodeEntity.Font.Italic = false;
            barcodeEntity.Font.Underline = false;
            barcodeEntity.Font.Size = _defaultFontSize.PointsToScreenDots();
            return barcodeEntity;
        }

        public static GroupEntity CreateSVGGroupEntity(Region region, RectangleF entityBoundsInInches, string filePath, bool monochrome, Stream fileStream = null, bool maintainAspectRatio = true)
        {
            // The stream, the path, the bounds and the monochrome and aspect-ratio flags are all
            // forwarded to the converter, which builds the group entity.
            return Wmf2UdfConvertor.GetUdfEntityFromSVGFile(fileStream, filePath, Color.FromArgb(255, 0, 0, 0),
                        entityBoundsInInches, Color.FromArgb(255, 255, 255, 255), true, maintainAspectRatio, monochrome);
        }

        internal static ImageEntity CreateImageObject(Region region, string filePath)
        {
            byte[] source = null;

            using (FileStream fsSource = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                source = new byte[fsSource.Length];
                int NumBytesToRead = 0;
                // Read can return fewer bytes than asked, so reading repeats from the current
                // offset. For example, with a 10,000-byte file, a first read of 4,096 bytes leads
                // to a request for the remaining 5,904. A read of zero ends the loop early.
                while (NumBytesToRead < fsSource.Length)
                {
                    var NumBytesRead = fsSource.Read(source, NumBytesToRead, Math.Min((int)fsSource.Length, ((int)fsSource.Length) - NumBytesToRead));
                    if (NumBytesRead <= 0) break;
                    NumBytesToRead += NumBytesRead;
                }
            }
            return CreateImageObject(region, source, filePath);
        }

        internal static ImageEntity CreateImageObject(Region region, byte[] imageData, string filePath)
        {
            // The entity is made from its type id, then given its parent region and initialized
            // before Load receives the image bytes.
            var imageEntity = (ImageEntity)EntityFactory.GetLabelObject("006A4243-C44E-47D3-86E4-690ADD99A87E");
            imageEntity.ParentRegion = region;
            imageEntity.Initialize();
            imageEntity.Load(imageData, filePath);
            return imageEntity;
        }

        public static RichTextEntity CreateTextEntity(Region region, DefaultProperties defaultProperties, RectangleF entityBoundsInInches, string defaultText)
        {
            // Only the location of the bounds is used, and the text is set after the defaults are
            // applied.
            var textEntity = (RichTextEntity)MakeCoreEntities.CreateRichText(region, entityBoundsInInches.Location);
            defaultProperties.Apply(textEntity);
            textEntity.Value.Text = defaultText;
            return textEntity;
        }
    }
}
