/*
 * Builds label designs in code: a Region set up as a single-label page, a Design that owns it, and
 * entities placed on that region, such as rich text, lines, rectangles, images and many outline
 * shapes. Most shape helpers come in pairs: a Build*Polyline method computes the points in the
 * coordinates of the bounds rectangle, and a Create*Entity method gets an object from
 * EntityFactory by a fixed Guid, casts it to PolyPolyLineEntity, sets ParentRegion, calls
 * Initialize and then adds that polyline. Overloads without a LabelPlacementParam use one shared
 * default that is created on first use. A caller typically creates a region, sizes it with
 * SetupDefaultRegion, links it with CreateNewDesign and then passes the region to the entity
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.UDF;
using CymeNia.Common.ExtensionMethods;

namespace CymeNia.BuildUDF
{
    /// <summary>
    /// All members are static, and the only state kept between calls is the cached default
    /// placement below.
    /// </summary>
    public static class BuildUDF
    {
        /// <summary>
        /// Backing field for DefaultLabelPlacement; it stays null until that property is first
        /// read.
        /// </summary>
        private static LabelPlacementParam m_defaultlabelPlacement;
        /// <summary>
        /// Gives the default-placement overloads the same LabelPlacementParam instance every time,
        /// so a change made to the returned object affects every later call that relies on the
        /// default.
        /// </summary>
        private static LabelPlacementParam DefaultLabelPlacement
        {
            get
            {
                // The object is built and filled by SetDefaults only on the first read; later
                // reads skip this block and return the cached instance.
                if (m_defaultlabelPlacement == null)
                {
                    m_defaultlabelPlacement = new LabelPlacementParam();
                    m_defaultlabelPlacement.SetDefaults();
                }
                return m_defaultlabelPlacement;
            }
        }

        /// <summary>
        /// Create an New region
        /// </summary>         
        public static Region CreateNewRegion()
        {
            // The region is returned unsized; SetupDefaultRegion gives it its dimensions and page
            // layout.
            Region region = new Region();

            return region;
        }

        /// <summary>
        /// Turns the region into a page holding exactly one label that fills it: no margins or
        /// gaps, a 1 x 1 grid, and a sub-label the same size as the region. For example, width 100
        /// and height 50 give one 100 x 50 sub-label. The orientation is set to Landscape whatever
        /// the ratio of width to height.
        /// </summary>
        public static void SetupDefaultRegion(double width, double height, Region region)
        {
            region.Width = width;
            region.Height = height;
            region.PageProperties.LeftMargin = 0;
            region.PageProperties.TopMargin = 0;
            region.PageProperties.SubLabelWidth = width; ;
            region.PageProperties.SubLabelHeight = height;
            region.PageProperties.HorizontalQty = 1;
            region.PageProperties.VerticalQty = 1;
            region.PageProperties.HorizontalGap = 0;
            region.PageProperties.VerticalGap = 0;
            region.PageProperties.PageOrientation = PageOrientation.Landscape;
        }

        /// <summary>
        /// Create an New Design along with a region
        /// </summary>         
        public static Design CreateNewDesign(Region region)
        {
            // The link goes both ways: the region is given this design as OwnerDesign, and the
            // design lists the region in Regions.
            Design design = new Design();

            region.OwnerDesign = design;
            design.Regions.Add(region);

            return design;
        }

        /// <summary>
        /// Returns a Text entity with specified values, which can be appended to the region or a group
        /// </summary>         
        public static RichTextEntity CreateText(RectangleF boundsRect, Region region, UdfFont font, string text, bool isWrap)
        {
            // The bounds rectangle comes first here, unlike the overload below, and this call
            // passes along the shared default placement.
            return CreateText(region, boundsRect, font, text, isWrap, DefaultLabelPlacement);
        }

        /// <summary>
        /// Returns a Text entity with specified values, which can be appended to the region with provided placement info
        /// </summary>         
        public static RichTextEntity CreateText(Region region,RectangleF boundsRect, UdfFont font, string text, bool isWrap, LabelPlacementParam labelPlacement)
        {
            // The `as` cast gives null if the factory returns something other than a
            // RichTextEntity; in that case no properties are set and the method returns null.
            RichTextEntity textObject = EntityFactory.GetLabelObject(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66")) as RichTextEntity;

            if (textObject != null)
            {
                textObject.ParentRegion = region;
                // ParentRegion is assigned before Initialize, the same order used by every
                // factory-based helper in this class.
                textObject.Initialize();

                // Wrapping is only ever switched on here; when isWrap is false, IsWrapText keeps
                // whatever value the entity already had.
                if (isWrap)
                {
                    textObject.IsWrapText = true;
                }

                // The entity's Position is the top-left corner of the bounds, and its size is
                // copied from the bounds.
                textObject.Position = boundsRect.Location;
                textObject.Width = boundsRect.Width;
                textObject.Height = boundsRect.Height;

                // The font and text on the document set the starting content, and AppendText can
                // add further runs to it later.
                RichTextDocument value = new RichTextDocument();
                value.Font = font;
                value.Text = text;

                textObject.Value = value;
            }

            return textObject;
        }
        
        /// <summary>
        /// When onNewLine is true, an empty paragraph is added first so the new run lands in it.
        /// Otherwise the run joins the last existing paragraph. In that case Value must already
        /// hold at least one paragraph, because the index used is Count - 1.
        /// </summary>
        public static void AppendText(RichTextEntity textObject, UdfFont font, string text, bool onNewLine)
        {
            if (onNewLine)
            {
                RichTextParagraph paragraph = new RichTextParagraph();
                textObject.Value.Paragraphs.Add(paragraph);
            }
            
            RichTextRun testrRun = new RichTextRun();
            testrRun.Font = font;
            testrRun.Text = text;
            textObject.Value.Paragraphs[textObject.Value.Paragraphs.Count - 1].Runs.Add(testrRun);
        }

        /// <summary>
        /// The text is built through CreateText, then ShapeTypeId is replaced with a template Guid
        /// and the prompt text is attached. This relies on CreateText returning a non-null entity.
        /// </summary>
        public static RichTextEntity CreateTemplateText(Region region, RectangleF boundsRect, UdfFont font, string text, bool isWrap, String promptText, LabelPlacementParam labelPlacement)
        {
            RichTextEntity textObject = CreateText(region, boundsRect, font, text, isWrap, labelPlacement);
            textObject.ShapeTypeId = new Guid("f69d13a3-48fb-4abb-97d5-64414cc15b2b");
            TemplateObjectHelper.SetTemplatePrompt(textObject, promptText);
            return textObject;
        }

        /// <summary>
        /// Returns a PolyLine with provided information. This line can then be appended to PolyLineEntitiy
        /// </summary>         
        public static PolyLine CreatePolygonLine(RectangleF bounds, int sides, double startAngle)
        {
            // Places `sides` vertices on the ellipse that fits inside the bounds, starting at
            // startAngle (in radians, because it is added to the radian step), and then scales the
            // result to fit the bounds. For example, sides = 4 with square bounds gives the four
            // points where the circle meets its axes when startAngle is 0.
            PolyLine polyline = new PolyLine();

            IList<PointF> points = GetPointOnEllipse(bounds, sides, startAngle, 0).ToList();

            for (int i = 0; i < points.Count; i++)
            {
                polyline.Points.Add(points[i]);
            }

            polyline.Filled = false;
            polyline.ScaleToFit(bounds);

            // If any coordinate is NaN, the polygon is swapped for a polyline with a single point
            // at bounds.Location. With 0 x 0 bounds, for example, GetRadius computes 0 / 0 and
            // produces NaN.
            return polyline.Points.Any(x => (Double.IsNaN(x.X) || Double.IsNaN(x.Y))) ? new PolyLine { Points = { bounds.Location } }: polyline;
        }
                

        /// <summary>
        /// Returns a PolyPolyLine with provided information. This line can then be appended to PolyPolyLineEntitiy
        /// </summary>         
        public static PolyPolyLineEntity CreatePolygonEntity(RectangleF bounds, int sides, double startAngle)
        {
            // This builds the entity with new rather than through EntityFactory, and it does not
            // set ParentRegion or call Initialize, unlike the Create*Entity methods below.
            PolyPolyLineEntity polygon = new PolyPolyLineEntity();
            PolyLine line = CreatePolygonLine(bounds, sides, startAngle);
            polygon.PolyLines.Add(line);
            return polygon;
        }

        /// <summary>
        /// A lazy iterator, so no point is computed until the caller enumerates it. The centre is
        /// the middle of the bounds, and the semi-major axis is half of the longer side. angleStep
        /// turns 360 / sides degrees into radians; for example, sides = 6 gives 60 degrees, which
        /// is pi / 3.
        /// </summary>
        private static IEnumerable<PointF> GetPointOnEllipse(RectangleF bounds, int sides, double startAngle, double angleOffset)
        {
            // A square counts as not horizontal, but then both semi-axes are equal, so swapping
            // them in GetPoint changes nothing.
            bool isHorizontalOriented = bounds.Width > bounds.Height;

            double semiMajorAxis = Math.Max(bounds.Width, bounds.Height) / 2f;
            double semiMinorAxis = Math.Min(bounds.Width, bounds.Height) / 2f;
            double angleStep = (360.0 / sides) * Math.PI / 180;
            PointF startPoint = new PointF((float)(bounds.X + (bounds.Width / 2.0)), (float)(bounds.Y + (bounds.Height / 2.0)));

            for (int i = 0; i < sides; i++)
            {
                // angleOffset is measured in whole steps and is added before scaling. For example,
                // i = 2, sides = 6 and startAngle = 0 give 2pi/3; CreatePolygonLine always passes
                // an offset of 0.
                double currentAngle = ((i + angleOffset) * angleStep) + startAngle;
                double radius = GetRadius(semiMajorAxis, semiMinorAxis, currentAngle);

                yield return GetPoint(currentAngle, radius, startPoint, isHorizontalOriented);
            }
        }

        /// <summary>
        /// The cosine part runs along the major axis. When the bounds are taller than wide, the X
        /// and Y offsets are swapped so the major axis lies along Y. Offset comes from the imported
        /// extension methods, and its result is assigned back to the point.
        /// </summary>
        private static PointF GetPoint(double currentAngle, double radius, PointF startPoint, bool isHorizontalOriented)
        {
            double xOffset = radius * Math.Cos(currentAngle);
            double yOffset = radius * Math.Sin(currentAngle);

            PointF pointOnEllipse = startPoint;

            if (isHorizontalOriented)
                pointOnEllipse = pointOnEllipse.Offset(xOffset, yOffset);
            else
                pointOnEllipse = pointOnEllipse.Offset(yOffset, xOffset);

            return pointOnEllipse;
        }

        private static double GetRadius(double semiMajorAxis, double semiMinorAxis, double angle)
        {
            // This is the polar radius of an ellipse measured from its major axis: ab / sqrt((b
            // cos t)^2 + (a sin t)^2). For example, with a = 2 and b = 1, t = 0 gives 2 / 1 = 2
            // and t = pi/2 gives 2 / 2 = 1. When a = b the result is a at every angle.
            return (semiMajorAxis * semiMinorAxis) / Math.Sqrt(Math.Pow(semiMinorAxis * Math.Cos(angle), 2) + Math.Pow(semiMajorAxis * Math.Sin(angle), 2));
        }

        /// <summary>
        /// Returns a Line entity with provided information
        /// </summary>         
        public static LineEntity CreateLine(Region region, PointF startPoint, PointF endPoint)
        {
            // Delegates entirely to MakeCoreEntities; no AddEntityToRegion call follows, unlike
            // the rectangle and image helpers.
            return MakeCoreEntities.CreateLine(region, startPoint, endPoint);
        }

        public static LineEntity CreateLine(Region region, PointF startPoint, PointF endPoint, LabelPlacementParam labelPlacement)
        {
            return MakeCoreEntities.CreateLine(region, startPoint, endPoint);
        }

        /// <summary>
        /// Returns a Rectangle entity with provided information
        /// </summary>         
        public static RectangleEntity CreateRectangle(Region region, RectangleF boundsRect)
        {
            // The rectangle is created and then added to the region in two steps. The overload
            // below differs only in passing a labelPlacement to the add step.
            RectangleEntity rectangle = MakeCoreEntities.CreateRectangle(region, boundsRect);
            MakeCoreEntities.AddEntityToRegion(rectangle, region);
            return rectangle;
        }

        public static RectangleEntity CreateRectangle(Region region, RectangleF boundsRect, LabelPlacementParam labelPlacement)
        {
            RectangleEntity rectangle = MakeCoreEntities.CreateRectangle(region, boundsRect);
            MakeCoreEntities.AddEntityToRegion(rectangle, region, labelPlacement);
            return rectangle;
        }

        /// <summary>
        /// Returns a Image entity with provided information
        /// </summary>       
        public static ImageEntity CreateImage(Region region, RectangleF boundsRect, String imagePath, bool stretchImage)
        {
            // Same create-then-add sequence as CreateRectangle; imagePath and stretchImage are
            // passed straight to MakeCoreEntities.
            ImageEntity image = MakeCoreEntities.CreateImage(region, boundsRect, imagePath, stretchImage);
            MakeCoreEntities.AddEntityToRegion(image, region);
            return image;
        }

        public static ImageEntity CreateImage(Region region, RectangleF boundsRect, String imagePath, bool stretchImage, LabelPlacementParam labelPlacement)
        {
            ImageEntity image = MakeCoreEntities.CreateImage(region, boundsRect, imagePath, stretchImage);
            MakeCoreEntities.AddEntityToRegion(image, region, labelPlacement);
            return image;
        }

        public static PolyPolyLineEntity CreatePolyPoly(Region region, List<PolyLine> polylines)
        {
            // Uses the shared default placement, so CreateStarEntity and CreateSealEntity get it
            // too.
            return CreatePolyPoly(region, polylines, DefaultLabelPlacement);
        }

        /// <summary>
        /// Returns a PolyPolyLine entity with provided information
        /// </summary>         
        public static PolyPolyLineEntity CreatePolyPoly(Region region, List<PolyLine> polylines, LabelPlacementParam labelPlacement)
        {
            // Returns null if MakeCoreEntities produces an entity that is not a
            // PolyPolyLineEntity.
            EntityBase polypoly = MakeCoreEntities.CreatePolyPoly(region, polylines, labelPlacement);
            return polypoly as PolyPolyLineEntity;
        }

        /// <summary>
        /// Copies the points in order into a new polyline and then applies the colours and the fill
        /// flag. If points is null, the foreach throws.
        /// </summary>
        public static PolyLine BuildPolyHelper(List<PointF> points, Color fillColor, Color outlineColor, bool filled)
        {
            PolyLine polyline = new PolyLine();

            foreach (PointF p in points)
            {
                polyline.Points.Add(p);
            }

            polyline.StrokeColor = outlineColor;
            polyline.FillColor = fillColor;
            polyline.Filled = filled;

            return polyline;
        }

        /// <summary>
        /// The apex is at the top centre, then the bottom-right and bottom-left corners follow;
        /// Closed joins the last point back to the apex. For example, bounds (0,0,10,8) give (5,0),
        /// (10,8) and (0,8).
        /// </summary>
        public static PolyLine BuildTrianglePolyline(RectangleF bounds)
        {
            PolyLine polyline = new PolyLine();
            polyline.Points.Add(new PointF((float)(bounds.Left + bounds.Width / 2), (float)bounds.Top));
            polyline.Points.Add(new PointF((float)(bounds.Left + bounds.Width), (float)(bounds.Top + bounds.Height)));
            polyline.Points.Add(new PointF((float)(bounds.Left), (float)(bounds.Top + bounds.Height)));
            polyline.Filled = false;
            polyline.Closed = true;
            polyline.Thickness = 0.01;
            return polyline;
        }

        public static PolyPolyLineEntity CreateTriangleEntity(Region region, RectangleF boundsRect)
        {
            // The factory object is cast to PolyPolyLineEntity; if the cast gives null, the method
            // returns null without building the triangle.
            EntityBase polyPolyLineObject = EntityFactory.GetLabelObject(new Guid("62A6B413-AABA-4beb-AEDB-157C2D4FC92C"));
            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                PolyLine line = BuildTrianglePolyline(boundsRect);
                polypoly.AddPolyLine(line);
            }

            return polypoly;
        }

        /// <summary>
        /// The star is fitted into a square whose side is the shorter side of the bounds, anchored
        /// at the bounds' top-left corner. For example, 10 x 6 bounds at (2,3) become a 6 x 6
        /// square at (2,3).
        /// </summary>
        public static PolyLine BuildStarPolyline(RectangleF bounds)
        {
            double side = Math.Min(bounds.Width, bounds.Height);
            PolyLine polyline = StarHelper.GetStarLine(new RectangleF(bounds.Location, new SizeF((float)side, (float)side)), 5, 0.63, Math.PI);
            return polyline;
        }

        /// <summary>
        /// Goes through CreatePolyPoly, and therefore the shared default placement, instead of
        /// calling the factory directly, and then stamps the star ShapeTypeId on the result.
        /// </summary>
        public static PolyPolyLineEntity CreateStarEntity(Region region, RectangleF boundsRect)
        {
            List<PolyLine> points = new List<PolyLine>();
            points.Add(BuildStarPolyline(boundsRect));
            PolyPolyLineEntity entity = CreatePolyPoly(region, points);

            entity.ShapeTypeId = new Guid("91A6BE04-8A46-4d05-8F0B-D96724889881");

            return entity;
        }

        /// <summary>
        /// Uses the same square fitting as BuildStarPolyline, but passes different fixed arguments
        /// to StarHelper.GetStarLine.
        /// </summary>
        public static PolyLine BuildSealPolyline(RectangleF bounds)
        {
            double side = Math.Min(bounds.Width, bounds.Height);
            PolyLine polyline = StarHelper.GetStarLine(new RectangleF(bounds.Location, new SizeF((float)side, (float)side)),16, 0.33, Math.PI);
            return polyline;
        }

        /// <summary>
        /// Follows the same path as CreateStarEntity, with the seal's own ShapeTypeId.
        /// </summary>
        public static PolyPolyLineEntity CreateSealEntity(Region region, RectangleF boundsRect)
        {
            List<PolyLine> points = new List<PolyLine>();
            points.Add(BuildSealPolyline(boundsRect));
            PolyPolyLineEntity entity = CreatePolyPoly(region, points);

            entity.ShapeTypeId = new Guid("7876E665-BDC8-402B-956E-E7C2B93F08B7");

            return entity;
        }

        /// <summary>
        /// ArrowHelper supplies the outline for the given angle; this method then sets its style to
        /// unfilled, closed, rounded and thin.
        /// </summary>
        public static PolyLine BuildArrowPolyline(RectangleF bounds, Int32 angle)
        {         
            PolyLine polyline = ArrowHelper.GetArrowLine(bounds, angle);
            polyline.Filled = false;
            polyline.Closed = true;
            polyline.IsLineRounded = true;
            polyline.Thickness = 0.01;
            return polyline;
        }

        /// <summary>
        /// Uses an angle of 0.
        /// </summary>
        public static PolyLine BuildArrowPolyline(RectangleF bounds)
        {
            int angle = 0;
            PolyLine polyline = BuildArrowPolyline(bounds, angle);
            return polyline;
        }

        /// <summary>
        /// Applies the factory pattern to the arrow outline; the result is null if the factory
        /// object is not a PolyPolyLineEntity.
        /// </summary>
        public static PolyPolyLineEntity CreateArrowEntity(Region region, RectangleF boundsRect, Int32 angle)
        {
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("1B5D2F3F-2967-4f5e-89E9-BCC2DEC25FCC"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildArrowPolyline(boundsRect, angle));
            }

            return polypoly;
        }

        public static PolyPolyLineEntity CreateArrowEntity(Region region, RectangleF boundsRect)
        {
            Int32 angle = 0;
            PolyPolyLineEntity polyline = CreateArrowEntity(region, boundsRect, angle);        
            return polyline;
        }

        public static PolyLine BuildCirclePolyline(RectangleF bounds)
        {
            PolyLine polyline = new PolyLine();

            // Returns the polyline that MakeCircle builds for the bounds.
            polyline = PolyLineHelper.MakeCircle(bounds);

            return polyline;
        }

        /// <summary>
        /// The fill flag is applied to the built circle line just before it is added, so the
        /// default false gives an outline only.
        /// </summary>
        public static PolyPolyLineEntity CreateCircleEntity(Region region, RectangleF boundsRect, bool filled=false)
        {
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("42E4C69D-05E6-4fa1-9935-E4B3BDCD35F6"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                PolyLine line = BuildCirclePolyline(boundsRect);
                line.Filled = filled;
                polypoly.AddPolyLine(line);
            }

            return polypoly;
        }

        /// <summary>
        /// Draws a plus shape on a 4 x 4 grid over the bounds, so each arm is half as wide as the
        /// bounds in that direction. For example, bounds (0,0,8,8) give x = y = 2 and the points
        /// (2,0), (6,0), (6,2), (8,2), (8,6), (6,6), (6,8), (2,8), (2,6), (0,6), (0,2), (2,2),
        /// traced clockwise.
        /// </summary>
        public static PolyLine BuildCrossPolyline(RectangleF bounds)
        {
            PolyLine polyline = new PolyLine();
            double x = bounds.Width / 4;
            double y = bounds.Height / 4;

            polyline.Points.Add(new PointF((float)(bounds.Left + x),     (float)(bounds.Top)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x * 3), (float)(bounds.Top)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x * 3), (float)(bounds.Top + y)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x * 4), (float)(bounds.Top + y)));                    
            polyline.Points.Add(new PointF((float)(bounds.Left + x * 4), (float)(bounds.Top + y * 3)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x * 3), (float)(bounds.Top + y * 3)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x * 3), (float)(bounds.Top + y * 4)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x),     (float)(bounds.Top + y * 4)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x),     (float)(bounds.Top + y * 3)));                    
            polyline.Points.Add(new PointF((float)(bounds.Left),         (float)(bounds.Top + y * 3)));
            polyline.Points.Add(new PointF((float)(bounds.Left),         (float)(bounds.Top + y)));
            polyline.Points.Add(new PointF((float)(bounds.Left + x),     (float)(bounds.Top + y)));

            polyline.Filled = false;
            polyline.Closed = true;
            polyline.Thickness = 0.01;
            return polyline;
        }

        public static PolyPolyLineEntity CreateCrossEntity(Region region, RectangleF boundsRect)
        {
            // Same factory pattern as the other shape entities, using the cross outline.
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("E1C551BA-305D-4561-8DED-171ECCD97F23"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildCrossPolyline(boundsRect));
            }

            return polypoly;
        }

        /// <summary>
        /// Connects the midpoints of the four edges: top, right, bottom, left, and then the top
        /// again. For example, bounds (0,0,10,6) give (5,0), (10,3), (5,6), (0,3), (5,0).
        /// </summary>
        public static PolyLine BuildDiamondPolyline(RectangleF bounds)
        {
            PolyLine polyline = new PolyLine();

            polyline.Points.Add(new PointF((float)(bounds.Left + bounds.Width / 2), (float)(bounds.Top)));
            polyline.Points.Add(new PointF((float)(bounds.Right), (float)(bounds.Top + bounds.Height / 2)));
            polyline.Points.Add(new PointF((float)(bounds.Left + bounds.Width / 2), (float)(bounds.Bottom)));
            polyline.Points.Add(new PointF((float)bounds.Left, (float)(bounds.Top + bounds.Height / 2)));
            polyline.Points.Add(new PointF((float)(bounds.Left + bounds.Width / 2), (float)(bounds.Top)));

            polyline.Filled = false;
            polyline.Closed = true;
            polyline.Thickness = 0.01;
            return polyline;
        }

        public static PolyPolyLineEntity CreateDiamondEntity(Region region, RectangleF boundsRect)
        {
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("278185D4-8DD1-4630-A917-D7E67B726543"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildDiamondPolyline(boundsRect));
            }

            return polypoly;
        }

        public static PolyLine BuildEllipsePolyline(RectangleF bounds)
        {            
            PolyLine polyline = new PolyLine();

            // Returns the polyline that MakeEllipse builds for the bounds.
            polyline = PolyLineHelper.MakeEllipse(bounds);

            return polyline;
        }

        public static PolyPolyLineEntity CreateEllipseEntity(Region region, RectangleF boundsRect)
        {
            // Same factory pattern, using the ellipse outline.
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("B189B123-0199-4eca-9824-A3EB05D939B4"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildEllipsePolyline(boundsRect));
            }

            return polypoly;
        }
        
        /// <summary>
        /// The radius is half of the shorter side, and the centre sits that far in from the
        /// top-left corner, so in non-square bounds the circle hugs the left or top edge. For
        /// example, 10 x 6 bounds at (0,0) give radius 3 and centre (3,3). The first arc is
        /// appended as returned and the second in reverse order.
        /// </summary>
        public static PolyLine BuildProhibitedCirclePolyline(RectangleF bounds)
        {
            PolyLine polyline = new PolyLine();
            
            double min = Math.Min(bounds.Height / 2, bounds.Width / 2);
            PointF middle = new PointF((float)(bounds.Left + (min)), (float)(bounds.Top + (min)));            
            polyline.Points.AddRange(PolyLineHelper.MakeArc(middle, min, 315, 135, 1, 1));
            polyline.Points.AddRange(PolyLineHelper.MakeArc(middle, min, 135, 315, 1, 1).Reverse());
            polyline.Filled = false;
            polyline.Closed = true;
            // As in CreatePolygonLine, a NaN coordinate swaps the shape for a single point at
            // bounds.Location; IsLineRounded is then set on whichever polyline is returned.
            PolyLine result = polyline.Points.Any(x => (Double.IsNaN(x.X) || Double.IsNaN(x.Y))) ? new PolyLine { Points = { bounds.Location } } : polyline;
            result.IsLineRounded = true;
            return result;
        }

        public static PolyPolyLineEntity CreateProhibitedCircleEntity(Region region, RectangleF boundsRect)
        {
            // Same factory pattern, using the prohibited-circle outline.
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("3DE89CB2-E954-4c73-B82B-6112C4E17824"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildProhibitedCirclePolyline(boundsRect));
            }

            return polypoly;
        }

        /// <summary>
        /// Passes a fixed corner radius of 0.1 to BuildRoundedRetanglePolyline.
        /// </summary>
        public static PolyLine BuildrounderRetanglePolyline(RectangleF bounds)
        {
            double radius = 0.1;
            return BuildRoundedRetanglePolyline(bounds, radius);
        }

        public static PolyLine BuildRoundedRetanglePolyline(RectangleF bounds, double radius)
        {
            // MakeRoundedRectangle builds the whole outline from the bounds and the radius.
            var rrect = PolyLineHelper.MakeRoundedRectangle(bounds, radius);
            return rrect;
        }



        /// <summary>
        /// Same factory pattern, with the given corner radius passed through to the outline
        /// builder.
        /// </summary>
        public static PolyPolyLineEntity CreateRoundedRetangleEntity(Region region, RectangleF boundsRect, double radius)
        {
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("319EB7FC-6DF1-4B24-867E-E1A7C7209921"));
            
            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildRoundedRetanglePolyline(boundsRect, radius));
            }
            //this part is important to know what is the radius of corner when it is required to recall this function again by that radius
            polypoly.SetProperty("RoundeRectangleCornderRadiusKey", radius);


            return polypoly;

        }
        
        /// <summary>
        /// The side length is the smaller of width and height, and the square is anchored at the
        /// top-left corner. For example, bounds (0,0,10,6) give (0,0), (6,0), (6,6), (0,6); Closed
        /// draws the fourth edge.
        /// </summary>
        public static PolyLine BuildSquarePolyline(RectangleF bounds)
        {
            PolyLine polyline = new PolyLine();

            double length;

            if (bounds.Height < bounds.Width)
                length = bounds.Height;
            else
                length = bounds.Width;

            polyline.Points.Add(new PointF((float)(bounds.Left), (float)(bounds.Top)));
            polyline.Points.Add(new PointF((float)(bounds.Left + length), (float)(bounds.Top)));
            polyline.Points.Add(new PointF((float)(bounds.Left + length), (float)(bounds.Top + length)));
            polyline.Points.Add(new PointF((float)(bounds.Left), (float)(bounds.Top + length)));

            polyline.Filled = false;
            polyline.Closed = true;
            polyline.Thickness = 0.01;
            return polyline;
        }

        public static PolyPolyLineEntity CreateSquareEntity(Region region, RectangleF boundsRect)
        {
            // Same factory pattern, using the square outline.
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("C01BD149-5545-42e4-B1BA-F1D6A3F9286B"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildSquarePolyline(boundsRect));
            }

            return polypoly;
        }


        
        /// <summary>
        /// Draws a right-pointing block arrow. The shaft runs from Left to Right - HeadLength and
        /// is inset by HeadWidth from the top and bottom, the head spans the full height, and the
        /// tip is at the middle of the right edge. For example, bounds (0,0,20,10) with HeadLength
        /// 5 and HeadWidth 3 give a shaft between y 3 and 7 up to x 15, and a tip at (20,5). Unlike
        /// the other outlines, this one is filled.
        /// </summary>
        public static PolyLine BuildAdvancedArrowPolyline(RectangleF bounds, ArrowData arrowData)
        {       
            PolyLine polyline = new PolyLine();
            polyline.Points.Add(new PointF((float)(bounds.Left),                 (float)(bounds.Bottom-arrowData.HeadWidth)));
            polyline.Points.Add(new PointF((float)(bounds.Left),                 (float)(bounds.Top + arrowData.HeadWidth)));
            polyline.Points.Add(new PointF((float)(bounds.Right - arrowData.HeadLength),   (float)(bounds.Top + arrowData.HeadWidth)));
            polyline.Points.Add(new PointF((float)(bounds.Right - arrowData.HeadLength),   (float)(bounds.Top)));
            polyline.Points.Add(new PointF((float)(bounds.Right),                (float)(bounds.Top + bounds.Height/2)));           
            polyline.Points.Add(new PointF((float)(bounds.Right - arrowData.HeadLength),   (float)(bounds.Bottom)));
            polyline.Points.Add(new PointF((float)(bounds.Right - arrowData.HeadLength),   (float)(bounds.Bottom-arrowData.HeadWidth)));
            polyline.Filled = true;
            polyline.Closed = true;
            polyline.IsLineRounded = false;
            polyline.Thickness = 0.001;
            return polyline;
        }
        
        public static PolyPolyLineEntity CreateAdvancedArrowEntity(Region region, RectangleF boundsRect, ArrowData arrowData)
        {
            // Same factory pattern; arrowData is passed straight to the polyline builder.
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("DED16C30-0089-450D-A63A-9FFCB1DDE14E"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildAdvancedArrowPolyline(boundsRect, arrowData));
            }

            return polypoly;
        }
        
        /// <summary>
        /// Point positions are computed from pointX and pointY, both 0: an arc of radius topMargin
        /// centred at (topMargin, arrowHeight / 2) between angles 230 and 310, followed by the
        /// points (arrowWidth, 0) and (arrowWidth, arrowHeight). For example, arrowWidth 10,
        /// arrowHeight 4 and topMargin 1 put the arc centre at (1,2) and the end points at (10,0)
        /// and (10,4); Closed joins the last point back to the first arc point.
        /// </summary>
        public static PolyLine BuildEuropeanArrowPolyline(RectangleF bounds,
            double arrowWidth, double arrowHeight, double topMargin,
            System.Drawing.Color color, double thickness)
        {

            List<PointF> points = new List<PointF>();
            double pointX = 0;
            double pointY = 0;

            //Determine the half circle point position;            
            IList<PointF> arcPoints = PolyLineHelper.MakeArc(
                new PointF((float)(pointX + topMargin), (float)(pointY + arrowHeight / 2)),
                topMargin, 230, 310, 1, 10);

            foreach (PointF point in arcPoints)
                points.Add(point);

            //Determine the arrow line top end point.
            points.Add(new PointF((float)(pointX + arrowWidth), (float)(pointY)));

            //Determine the arrow line bottom end point.
            points.Add(new PointF((float)(pointX + arrowWidth), (float)(pointY + arrowHeight)));


            // Create the PolyLine object
            PolyLine polyline = new PolyLine();
            // The list is assigned to Points rather than copied point by point as the other
            // builders do.
            polyline.Points = points;
            polyline.Filled = false;
            polyline.Closed = true;
            polyline.StrokeColor = color;
            polyline.Thickness = thickness;
            polyline.IsLineRounded = true;

            return polyline;
        }

        public static PolyPolyLineEntity CreateEuropeanArrowEntity(Region region, RectangleF boundsRect,
            double arrowWidth, double arrowHeight, double topMargin, 
            System.Drawing.Color color, double thickness)
        {          
            // Same factory pattern; every size and style argument is forwarded to
            // BuildEuropeanArrowPolyline.
            EntityBase polyPolyLineObject = CymeNia.UDF.EntityFactory.GetLabelObject(new Guid("DB2F95AB-B60D-4708-A8B3-2D4D35C5429D"));

            PolyPolyLineEntity polypoly = polyPolyLineObject as PolyPolyLineEntity;
            if (polypoly != null)
            {
                polypoly.ParentRegion = region;
                polypoly.Initialize();
                polypoly.AddPolyLine(BuildEuropeanArrowPolyline(boundsRect, arrowWidth, arrowHeight, topMargin, color, thickness));
            }

            return polypoly;
        }

    }
}
