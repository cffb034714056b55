/*
 * Builds drawing entities for a Region and attaches them to it. Most creators request an object
 * from EntityFactory.GetLabelObject with a UDFGuids key, cast it to the expected entity type, set
 * ParentRegion, call Initialize and then apply position and size from the caller's bounds.
 * AddEntityToRegion passes a LabelPlacementParam field by field to Region.AddLabelEntity, falling
 * back to one lazily built default instance. The image helpers copy raw bytes from a stream into
 * the entity and can resize it to fit its bounds without distortion, while the rich text helpers
 * build documents from paragraphs and runs.
 */
using System;
using System.Drawing;
using System.IO;

namespace CymeNia.UDF
{
    /// <summary>
    /// This class is used to make core entity objects within UDF Regions.  This version contains simplified API
    /// </summary>
    public static class MakeCoreEntities
    {
        /// <summary>
        /// Backing field for the shared default placement; one instance is handed to every caller,
        /// so changing its properties changes the defaults for all later calls.
        /// </summary>
        static LabelPlacementParam m_defaultlabelPlacement;
        private static LabelPlacementParam DefaultLabelPlacement
        {
            get
            {
                // Created on first use and filled by SetDefaults, so EveryNLabels and
                // VerticalOverride start at 1 rather than the int default 0.
                if(m_defaultlabelPlacement == null)
                {
                    m_defaultlabelPlacement = new LabelPlacementParam();
                    m_defaultlabelPlacement.SetDefaults();
                }

                return m_defaultlabelPlacement;
            }
        }

        public static Region CreateNewRegion()
        {
            Region tempRegion = new Region();
            return tempRegion;
        }

        /// <summary>
        /// Turns the region into a single-label layout: one label across and one down, no margins
        /// or gaps, portrait orientation.
        /// </summary>
        public static void SetupDefaultRegion(double width, double height, Region region)
        {
            //set dimensions
            region.Width = width;
            region.Height = height;

            //set page properties
            region.PageProperties.LeftMargin = 0;
            region.PageProperties.TopMargin = 0;

            // The one sub-label gets the full region size so it covers the whole region.
            region.PageProperties.SubLabelWidth = width;
            region.PageProperties.SubLabelHeight = height;

            region.PageProperties.HorizontalQty = 1;
            region.PageProperties.VerticalQty = 1;
            region.PageProperties.HorizontalGap = 0;
            region.PageProperties.VerticalGap = 0;
            region.PageProperties.PageOrientation = PageOrientation.Portrait;
        }

        //add entity to region using the default label placement param
        public static void AddEntityToRegion(this EntityBase entity, Region region)
        {
            // Extension form for entity.AddEntityToRegion(region); it uses the shared default
            // placement.
            AddEntityToRegion(entity, region, DefaultLabelPlacement);
        }

        //add entity to region using a specific label placement param
        public static void AddEntityToRegion(EntityBase entity, Region region, LabelPlacementParam labelPlacement)
        {
            // Copies each placement value across unchanged; only the values are passed on, not the
            // parameter object.
            region.AddLabelEntity(entity, labelPlacement.StartLabelNumber,
                        labelPlacement.EndLabelNumber, labelPlacement.EveryNLabels, labelPlacement.LabelProcessingDirection,
                        labelPlacement.VerticalOverride);
        }

        /// <summary>
        /// Same forwarding, with the zone id passed through to AddLabelEntity as well.
        /// </summary>
        public static void AddEntityToRegion(EntityBase entity, Region region, LabelPlacementParam labelPlacement, Guid zoneId)
        {
            region.AddLabelEntity(entity, labelPlacement.StartLabelNumber, labelPlacement.EndLabelNumber, labelPlacement.EveryNLabels,
                            labelPlacement.LabelProcessingDirection, labelPlacement.VerticalOverride, zoneId);
        }

        /*
         * Current convenience methods that do everything in one step
         */
        public static LineEntity CreateLine(Region region, PointF startPoint, PointF endPoint)
        {
            LineEntity line = null;

            // The factory returns an EntityBase; the as cast gives null if the object is not a
            // LineEntity, and that null is returned without any setup.
            EntityBase entity = EntityFactory.GetLabelObject(new Guid(UDFGuids.LMLine));
            line = entity as LineEntity;
            if (line != null)
            {
                // ParentRegion is assigned before Initialize and the geometry after it, the same
                // order most other creators here use.
                line.ParentRegion = region;
                line.Initialize();
                // The line, rectangle and poly-poly creators all set a fixed thickness of .05
                // after Initialize.
                line.LineThickness = .05;
                line.Point1 = startPoint;
                line.Point2 = endPoint;
            }

            return line;
        }

        public static RectangleEntity CreateRectangle(this Region region, RectangleF boundsRect)
        {
            RectangleEntity entity = null;

            EntityBase baseEntity = EntityFactory.GetLabelObject(new Guid(UDFGuids.Rectangle));
            entity = baseEntity as RectangleEntity;
            if (entity != null)
            {
                entity.ParentRegion = region;
                entity.Initialize();

                entity.LineThickness = .05;
                // RectangleF.Location is the top-left corner (X, Y) of the bounds; width and
                // height are copied separately.
                entity.Position = boundsRect.Location;
                entity.Width = boundsRect.Width;
                entity.Height = boundsRect.Height;
            }

            return entity;
        }

        public static PolyPolyLineEntity CreatePolyPolyLineEntity(Region region, RectangleF boundsRect, PolyLine polyLine)
        {
            PolyPolyLineEntity polyLineEntity = null;

            EntityBase entity = EntityFactory.GetLabelObject(new Guid(UDFGuids.PolyPoly));
            polyLineEntity = entity as PolyPolyLineEntity;
            if (polyLineEntity != null)
            {
                // Here the polyline is added before ParentRegion and Initialize, whereas
                // CreatePolyPoly adds its polylines after Initialize.
                polyLineEntity.AddPolyLine(polyLine);
                polyLineEntity.ParentRegion = region;
                polyLineEntity.Initialize();

                polyLineEntity.LineThickness = .05;
                polyLineEntity.Position = boundsRect.Location;
                polyLineEntity.Width = boundsRect.Width;
                polyLineEntity.Height = boundsRect.Height;
            }

            return polyLineEntity;
        }

        public static BarcodeEntity CreateBarcode(Region region, RectangleF boundsRect)
        {
            BarcodeEntity entity = null;

            EntityBase baseEntity = EntityFactory.GetLabelObject(new Guid(UDFGuids.Barcode));
            entity = baseEntity as BarcodeEntity;
            if (entity != null)
            {
                entity.ParentRegion = region;
                entity.Initialize();

                entity.Position = boundsRect.Location;
                entity.Width = boundsRect.Width;
                entity.Height = boundsRect.Height;
            }
            return entity;
        }

        //Load the image into the imageEntity.
        //If not stretchImage, then proportionally size the image up until on dimension (width or height) hits the size of the bounding box
        public static void LoadImage(ImageEntity imageEntity, Stream stream, string imagePath, bool stretchImage)
        {
            // The buffer is sized from stream.Length, so the stream must support Length; a stream
            // that does not throws NotSupportedException.
            var imageData = new byte[stream.Length];
            int index = 0, bytesRead;
            // Read may return fewer bytes than asked, so the loop keeps filling from index with
            // the remaining space, stream.Length - index, until Read returns 0; a 10,000-byte
            // stream read 4,096 bytes at a time next asks for 5,904. Reading starts at the
            // stream's current position.
            while ((bytesRead = stream.Read(imageData, index, Math.Min((int)stream.Length, (int)stream.Length - index))) > 0)
            {
                index += bytesRead;
            }

            // The second argument varies by caller: CreatePolyLineOrImage passes the extension,
            // the path overload of CreateImage the full path, and the stream overload an empty
            // string.
            imageEntity.Load(imageData, imagePath);

            if (!stretchImage)
            {
                // Fits the bitmap inside the entity's current width and height while keeping its
                // aspect ratio. Bounds 2 x 1 and bitmap 400 x 100: ratio 2/400 = 0.005 gives
                // height 0.5, which fits, so the size becomes 2 x 0.5. Bitmap 100 x 400: ratio
                // 0.02 gives height 8, too tall, so the ratio becomes 1/400 = 0.0025 and the size
                // 0.25 x 1.
                var ratio = imageEntity.Width / imageEntity.OriginalBitmapWidth;
                if ((imageEntity.OriginalBitmapHeight * ratio) > imageEntity.Height)
                    ratio = imageEntity.Height / imageEntity.OriginalBitmapHeight;
                imageEntity.Width = imageEntity.OriginalBitmapWidth * ratio;
                imageEntity.Height = imageEntity.OriginalBitmapHeight * ratio;
            }
        }

        /// <summary>
        /// Creates an entity for either a vector graphic or an image based on the extention of the image file name.
        /// </summary>
        /// <param name="region">Region that holds the new entity.</param>
        /// <param name="boundsRect">bounds of the image.</param>
        /// <param name="imageData">image file name, a semicolon and the base64 encoded image data.</param>
        /// <param name="stretchImage"></param>
        /// <param name="foregroundColor">foreground color</param>
        /// <param name="backgroundColor">background color</param>
        /// <param name="centerImageInBoundingBox"></param>
        /// <param name="maintainImageAspectRatioLoadingIntoBoundingBox"></param>
        /// <returns>The new entity</returns>
        public static EntityBase CreatePolyLineOrImage(this Region region, RectangleF boundsRect, string imageData, bool stretchImage, System.Drawing.Color foregroundColor, System.Drawing.Color backgroundColor, bool centerImageInBoundingBox = true, bool maintainImageAspectRatioLoadingIntoBoundingBox = true)
        {
            // Expected input is the file name, a semicolon, then base64 data; null or whitespace
            // throws ArgumentNullException and text without a semicolon throws ArgumentException.
            if (string.IsNullOrWhiteSpace(imageData)) throw new ArgumentNullException("imageData", "Image data is null");
            if (!imageData.Contains(';')) throw new ArgumentException("Image data must start with the image filename followed by a semicolon.", "imageData");
            // Splits at the first semicolon, so everything after it, including any later
            // semicolons, is treated as data; GetExtension returns the extension with its leading
            // dot, such as ".svg".
            var imagePath = imageData.Substring(0, imageData.IndexOf(';'));
            var extension = System.IO.Path.GetExtension(imagePath);
            var data = imageData.Substring(imageData.IndexOf(';') + 1);
            // Both vector extensions are matched case-insensitively and go to the SVG converter;
            // any other extension goes to the bitmap branch.
            if ((string.Compare(extension, ".xaml", StringComparison.CurrentCultureIgnoreCase) == 0)
                || (string.Compare(extension, ".svg", StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                GroupEntity entity;
                // Convert.FromBase64String throws FormatException if the data part is not valid
                // base64; the memory stream is disposed once the conversion returns.
                using(MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
                {
                    entity = Wmf2UdfConvertor.GetUdfEntityFromSVGFile(stream, null, foregroundColor, boundsRect, backgroundColor, centerImageInBoundingBox, maintainImageAspectRatioLoadingIntoBoundingBox, true);
                }

                // This branch calls no Initialize; it only attaches the converted group to the
                // region and moves it to the top-left corner of the bounds.
                entity.ParentRegion = region;
                entity.Position = boundsRect.Location;

                // The scale factors map the converted size onto the bounds: a group of 50 x 25 in
                // bounds of 100 x 100 gets xScale 2 and yScale 4.
                var xScale = boundsRect.Width / entity.Width;
                var yScale = boundsRect.Height / entity.Height;

                entity.Resize(xScale, yScale);

                return entity;
            }
            else
            {
                // Unsupported extensions throw ArgumentException before any entity is created; the
                // direct cast throws InvalidCastException if the factory returns another type.
                if (!ImageEntity.IsValidFile(extension)) throw new ArgumentException("The specified image type is not supported.", "imageData");
                var imageEntity = (ImageEntity)EntityFactory.GetLabelObject(new Guid(UDFGuids.Image));
                imageEntity.ParentRegion = region;
                imageEntity.Initialize();
                // The bounds are set before loading, so when stretchImage is false LoadImage fits
                // the bitmap inside them.
                imageEntity.Position = boundsRect.Location;
                imageEntity.Width = boundsRect.Width;
                imageEntity.Height = boundsRect.Height;
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
                {
                    LoadImage(imageEntity, stream, extension, stretchImage);
                }
                return imageEntity;
            }
        }

        //Create a new image from a string path
        public static ImageEntity CreateImage(Region region, RectangleF boundsRect, string imagePath, bool stretchImage)
        {
            EntityBase entity = EntityFactory.GetLabelObject(new Guid(UDFGuids.Image));
            ImageEntity imageEntity = entity as ImageEntity;
            imageEntity.ParentRegion = region;
            imageEntity.Initialize();

            imageEntity.Position = boundsRect.Location;
            imageEntity.Width = boundsRect.Width;
            imageEntity.Height = boundsRect.Height;
            // FilePath is stored even if IsValidFile rejects the path; in that case no data is
            // loaded and the entity is returned at the given size.
            imageEntity.FilePath = imagePath;

            if (ImageEntity.IsValidFile(imagePath))
            {
                // The file stream is disposed after LoadImage has copied its bytes.
                using (FileStream fileStream = File.OpenRead(imagePath))
                {
                    LoadImage(imageEntity, fileStream, imagePath, stretchImage);
                }
            }
            
            return imageEntity;
        }
        
        //Create a new image from an existing stream
        public static ImageEntity CreateImage(Region region, RectangleF boundsRect, Stream stream, bool stretchImage)
        {
            // The caller keeps ownership of the stream: it is read from its current position and
            // is not disposed here.
            ImageEntity imageEntity = (ImageEntity)EntityFactory.GetLabelObject(new Guid(UDFGuids.Image));
            imageEntity.ParentRegion = region;
            imageEntity.Initialize();

            imageEntity.Position = boundsRect.Location;
            imageEntity.Width = boundsRect.Width;
            imageEntity.Height = boundsRect.Height;

            LoadImage(imageEntity, stream, string.Empty, stretchImage);
            return imageEntity;
        }

        public static GroupEntity CreateGroupEntity(Region region, RectangleF boundsRect, bool isChildDepended)
        {
            // Uses the Group key, unlike CreateGroup, which requests GroupTool; IsChildDepended is
            // set after Initialize.
            GroupEntity groupEntity = (GroupEntity)EntityFactory.GetLabelObject(new Guid(UDFGuids.Group));

            groupEntity.ParentRegion = region;
            groupEntity.Initialize();
            groupEntity.IsChildDepended = isChildDepended;

            groupEntity.Position = boundsRect.Location;
            groupEntity.Width = boundsRect.Width;
            groupEntity.Height = boundsRect.Height;

            return groupEntity;
        }

        public static RichTextEntity CreateRichText(Region region, PointF location)
        {
            //optional call to be used without specifying a string
            return CreateRichText(region, location, String.Empty);
        }

        public static RichTextEntity CreateRichText(Region region, PointF location, string text)
        {
            // Returns null without setup if the factory object is not a RichTextEntity.
            EntityBase entity = EntityFactory.GetLabelObject(new Guid(UDFGuids.RichText));
            RichTextEntity richTextEntity = entity as RichTextEntity;
            if (richTextEntity != null)
            {
                richTextEntity.ParentRegion = region;
                richTextEntity.Initialize();

                richTextEntity.Position = location;
                // The text goes into the Value document present after Initialize rather than into
                // a new document.
                richTextEntity.Value.Text = text;
            }

            return richTextEntity;
        }

        public static RichTextEntity CreateWrapRichText(this Region region, RectangleF boundsRect)
        {
            EntityBase entity = EntityFactory.GetLabelObject(new Guid(UDFGuids.RichText));
            RichTextEntity richTextEntity = entity as RichTextEntity;
            if (richTextEntity != null)
            {
                richTextEntity.ParentRegion = region;
                richTextEntity.Initialize();

                richTextEntity.Position = boundsRect.Location;
                richTextEntity.Width = boundsRect.Width;
                richTextEntity.Height = boundsRect.Height;
                // Wrapping is turned on and the text box is sized to the bounds, unlike
                // CreateRichText, which sets only a position.
                richTextEntity.IsWrapText = true;
            }

            return richTextEntity;
        }

        public static RichTextEntity CreateWrapRichText(Region region, RectangleF boundsRect, UdfFont font, string text)
        {
            // The Value document from Initialize is replaced by a new one carrying the given font
            // and text.
            RichTextEntity rt = CreateWrapRichText(region, boundsRect);
            RichTextDocument doc = new RichTextDocument();
            doc.Font = font;
            doc.Text = text;

            rt.Value = doc;

            return rt;
        }

        public static void AppendText(RichTextEntity textEntity, UdfFont font, string text, bool onNewLine)
        {
            // The run always goes into the last paragraph. With onNewLine a new empty paragraph is
            // added first; without it the document must already have a paragraph, or the index of
            // -1 throws ArgumentOutOfRangeException.
            if (onNewLine)
            {
                //create new paragraph
                RichTextParagraph newPar = new RichTextParagraph();
                textEntity.Value.Paragraphs.Add(newPar);
            }

            RichTextRun newRun = new RichTextRun();
            newRun.Font = font;
            newRun.Text = text;
            textEntity.Value.Paragraphs[textEntity.Value.Paragraphs.Count - 1].Runs.Add(newRun);
        }

        public static PolyPolyLineEntity CreatePolyPoly(Region region, System.Collections.Generic.List<PolyLine> polylines)
        {
            // Uses the shared default placement, which the overload below does not read.
            return CreatePolyPoly(region, polylines, DefaultLabelPlacement);
        }

        //Custom label placement is currently not supported for polyline entities
        //Even though the label placement properties are not used, the parameter will be left in place for future
        //expansion
        public static PolyPolyLineEntity CreatePolyPoly(Region region, System.Collections.Generic.List<PolyLine> polylines, 
            LabelPlacementParam labelPlacement)
        {
            PolyPolyLineEntity polyPoly = null;

            EntityBase entity = EntityFactory.GetLabelObject(new Guid(UDFGuids.PolyPoly));
            polyPoly = entity as PolyPolyLineEntity;
            if (polyPoly != null)
            {
                polyPoly.ParentRegion = region;
                polyPoly.Initialize();

                // Polylines are added after Initialize, in list order.
                foreach (PolyLine polyLine in polylines)
                {
                    polyPoly.AddPolyLine(polyLine);
                }
            }

            return polyPoly;
        }
        
        public static PolyLine CreatePolyLine(System.Collections.Generic.List<PointF> points)
        {
            PolyLine polyline = new PolyLine();
            // The caller's list is assigned, not copied, so later changes to that list show up in
            // the polyline.
            polyline.Points = points;
            return polyline;
        }

        /// <summary>
        /// Builds a polyline from the given points and colors.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="fillColor">Color of the fill.</param>
        /// <param name="outlineColor">Color of the outline.</param>
        /// <param name="filled">if set to <c>true</c> [filled].</param>
        /// <returns></returns>
        public static PolyLine BuildPolyHelper(System.Collections.Generic.List<PointF> points, Color fillColor, Color outlineColor, bool filled)
        {
            PolyLine polyline = new PolyLine();
            // Points are added one by one to the polyline's own Points list, so unlike
            // CreatePolyLine the caller's list is not shared.
            foreach (PointF point in points)
            {
                polyline.Points.Add(point);
            }

            polyline.StrokeColor = outlineColor;
            polyline.FillColor = fillColor;
            polyline.Filled = filled;
            
            return polyline;
        }
        //Group entities
        public static GroupEntity CreateGroup(Region region, System.Collections.Generic.IEnumerable<EntityBase> entities)
        {
            // The direct cast throws InvalidCastException if the factory returns another type.
            // Children are added before Initialize, and IsChildDepended is set to true after it.
            GroupEntity group = (GroupEntity)EntityFactory.GetLabelObject(new Guid(UDFGuids.GroupTool));
            group.ParentRegion = region;

            foreach (EntityBase entity in entities)
            {
                group.AddEntity(entity);
            }

            group.Initialize();
            group.IsChildDepended = true;

            return group;
        }
    }
}
