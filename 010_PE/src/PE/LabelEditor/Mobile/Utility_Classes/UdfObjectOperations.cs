/*
 * Static helpers over a label design's regions and entities: refitting a design to a new part,
 * placing a locked background image on a template, cloning entities, building zone lists from part
 * info and creating their zone containers, and finding which printable zone an entity overlaps.
 * CreateZones feeds AddZoneContainerEntitiesToLabel and the zone-based queries. Zone BoundsRect
 * values and entity bounds from GetEntityRect are both in dots, while zone containers receive inch
 * bounds.
 */
using System.Drawing;

using CymeNia.LabelEditor.CommandHistory;
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.Renderers;
using PE.Renderers.AutoFit;

using CymeNia.UDF;
using CymeNia.LabelPartsDB;
using CymeNia.Common.ExtensionMethods;
using System.Linq;
using Region = CymeNia.UDF.Region;
using SizeF = System.Drawing.SizeF;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.Utility_Classes
{
    public class UdfObjectOperations
    {

        /// <summary>
        /// Preprinted graphics are stripped from both region lists before any region is resized
        /// from the part info, and the background step comes last.
        /// </summary>
        public static void UpdateDesignFromNewPart(Design design, LabelPartInfo partInfo, string backgroundImage)
        {
            RemoveBackgroundImageFromDesign(design);
            AdjustLayoutSizes(design.Regions, partInfo);
            AdjustLayoutSizes(design.TemplateRegions, partInfo);
            AddBackgroundImageToDesign(design, partInfo, backgroundImage);
        }

        /// <summary>
        /// The image is sized to one sub-label and marked as a preprinted template graphic. It is
        /// also locked against moving, printing and selection.
        /// </summary>
        internal static ImageEntity AddBackgroundImageToTemplate(Region templateRegion, string backgroundImage)
        {
            var imageEntity = UdfObjectCreationHelper.CreateImageObject(templateRegion, backgroundImage);
            imageEntity.SetProperty("IsPrePrintedImage", true);
            imageEntity.Width = templateRegion.PageProperties.SubLabelWidth;
            imageEntity.Height = templateRegion.PageProperties.SubLabelHeight;
            imageEntity.Resize(1, 1);
            if (templateRegion.PageProperties.PageOrientation == PageOrientation.Landscape)
            {

                // In landscape the image turns 90 about the origin and is then moved to (cy - cx,
                // cx - cy); a 4 by 2 sub-label gives cx 2, cy 1 and position (-1, 1).
                imageEntity.Rotate(new System.Drawing.PointF(0, 0), 90);
                var cx = templateRegion.PageProperties.SubLabelWidth / 2;
                var cy = templateRegion.PageProperties.SubLabelHeight / 2;

                var posX = cy - cx;
                var posY = cx - cy;

                var newPos = new PointF((float)posX, (float)posY);
                imageEntity.Position = newPos;
            }
            // Make sure it stays in place
            imageEntity.SizeType = SizingType.AllowStretching;
            imageEntity.CanMove = false;
            imageEntity.CanPrint = false;
            imageEntity.CanSelect = false;
            imageEntity.MonochormizeImage = false;
            imageEntity.IsTemplate = true;

            // When both sides are within 0.0625 of the bitmap's original size, for example 4.05
            // against 4.0, the stretch setting gives way to KeepOriginalSize.
            double errorX = Math.Abs(imageEntity.Width - imageEntity.OriginalBitmapWidth);
            double errorY = Math.Abs(imageEntity.Height - imageEntity.OriginalBitmapHeight);
            double min = 0.0625;
            if (errorX < min && errorY < min)
            {
                imageEntity.SizeType = SizingType.KeepOriginalSize;
            }

            // With no label contents the image is added once; otherwise the same image instance is
            // added to every existing label content by its label number.
            if (templateRegion.LabelContents.Count == 0)
            {
                templateRegion.AddLabelEntity(imageEntity, 0, 0);
            }
            else
            {
                foreach (var lbl in templateRegion.LabelContents)
                {
                    templateRegion.AddLabelEntity(imageEntity, lbl.LabelNumber);
                }
            }

            return imageEntity;
        }

        /// <summary>
        /// Each region is updated in place from the part info; an empty list changes nothing.
        /// </summary>
        internal static void AdjustLayoutSizes(List<Region> regionCollection, LabelPartInfo partInfo)
        {
            foreach (Region region in regionCollection)
            {
                partInfo.UpdateRegionFromPartInfo(region);
            }

        }

        /// <summary>
        /// Template regions are searched in order and the first entity with the ID wins. Only its
        /// clone is returned and no region is changed; a missing ID throws
        /// InvalidOperationException.
        /// </summary>
        public static EntityBase FindAndCloneTemplateObjectById(Design design, Guid templateObjectId)
        {
            //Find Template Object In Template Layout
            foreach (Region regionItem in design.TemplateRegions)
            {
                EntityBase templateEntity = regionItem.LabelEntities.FirstOrDefault(x => x.ID == templateObjectId);

                if (templateEntity != null)
                {
                    //Clone It And Add It To Editor Layout
                    EntityBase templateClone = templateEntity.Clone();
                    return templateClone;
                }
            }

            throw new InvalidOperationException("No template object found");
        }

        public static List<ZoneItem> CreateZones(Region region, int labelNumber, LabelPartInfo partInfo)
        {
            List<ZoneItem> listZones = new List<ZoneItem>();

            // The override height is written to the clone, while zones are still matched against
            // the original partInfo.Height.
            LabelPartInfo partInfoClone = partInfo.Clone();

            LabelContent labelContent = region.LabelContents.Find(labelNumber);

            // Handle overrides.
            if (partInfoClone.IsContinuous && labelContent != null && labelContent.OverrideLabelLength.HasValue)
            {
                // The override applies only to a continuous part whose label content has
                // OverrideLabelLength. Zones as tall as the original part follow it and others
                // keep their height: with part height 40000 and override 60000, a 40000 zone
                // becomes 60000 while a 10000 zone stays.
                partInfoClone.Height = labelContent.OverrideLabelLength.Value;

                foreach (LabelZoneInfo zoneInfo in partInfoClone.Zones)
                {
                    if (zoneInfo.Height == partInfo.Height) zoneInfo.Height = partInfoClone.Height;
                }
            }

            listZones = partInfoClone.Zones.Select(zoneInfo => new ZoneItem(zoneInfo, partInfoClone)).ToList();
            // A part without zones yields one zone for the whole part. That zone is updated with
            // the content's override length when present, whether or not the part is continuous,
            // and otherwise with PrintableWidth.
            if (partInfoClone.Zones.Count == 0)
            {
                var zoneItem = new ZoneItem(partInfoClone);
                if (labelContent != null && labelContent.OverrideLabelLength.HasValue)
                {
                    zoneItem.UpdateFromPartInfo(partInfoClone, labelContent.OverrideLabelLength.Value);
                }

                else
                {
                    zoneItem.UpdateFromPartInfo(partInfoClone, partInfoClone.PrintableWidth);
                }

                listZones.Add(zoneItem);
            }

            return listZones;
        }

        /// <summary>
        /// This method will loop through all the zones for the selected part,
        /// create a new ZoneContainer and resize it .
        /// </summary>
        /// <param name="region"></param>
        /// <param name="labelNumber"></param>
        /// <param name="partInfo"></param>
        /// <param name="overrideLabelLength"></param>
        public static void AddZoneContainerEntitiesToLabel(Region region, int labelNumber, LabelPartInfo partInfo, double? overrideLabelLength)
        {
            LabelContent labelContent = region.LabelContents.Find(labelNumber);
            if (labelContent != null)
            {
                // Zone containers already added to this row at the specified label number.
                return;
            }

            // The override is used only for a continuous part, as a cloned part height of the
            // override times 10000 truncated to int; 2.5 gives 25000.
            if (overrideLabelLength != null)
            {
                if (partInfo.IsContinuous)
                {
                    partInfo = partInfo.Clone();
                    partInfo.Height = (int)(overrideLabelLength * 10000d);
                }
            }

            // This point is reached only when no label content exists for labelNumber, so
            // CreateZones finds no content override and the length comes solely from the clone
            // above.
            List<ZoneItem> listZones = CreateZones(region, labelNumber, partInfo);

            foreach (ZoneItem zoneItem in listZones)
            {
                // Only printable zones get a zone container, which is given the zone's bounds in
                // inches and sized to match them.
                if (zoneItem.Type != CymeNia.LabelPartsDB.ZoneType.Printable)
                {
                    continue;
                }

                //Set the zone bounds
                ZoneContainerEntity zoneContainer = region.GetZoneContainer(zoneItem.Id, labelNumber, true);
                zoneContainer.ZoneBounds = zoneItem.BoundsRectInInches;

                // Set Width and Height
                zoneContainer.Height = zoneContainer.ZoneBounds.Height;
                zoneContainer.Width = zoneContainer.ZoneBounds.Width;
            }
        }

        /// <summary>
        /// The clipboard copy is unbound if data-bound, given a new ID, and has its region and
        /// parent cleared so it is not tied to the source.
        /// </summary>
        internal static EntityBase CloneLabelEntityForClipboard(EntityBase labelEntity)
        {
            EntityBase labelEntityClone = labelEntity.Clone();

            if (labelEntityClone.SupportsDataBinding)
            {
                var interfaceEntityClone = labelEntityClone as IDataBoundEntity;

                if (interfaceEntityClone.IsDataBound)
                {
                    interfaceEntityClone.Unbind();
                }
            }

            labelEntityClone.ID = Guid.NewGuid();
            labelEntityClone.ParentRegion = null;
            labelEntityClone.Parent = null;
            return labelEntityClone;
        }

        internal static EntityBase AddClonedLabelEntity(int labelSurfaceNumber, int labelNumberToInsert, Region region, EntityBase labelEntity, bool isLineMode)
        {
            // The zone is looked up on the original before cloning, so the copy goes into the same
            // zone ID; without a zone it goes straight into the label.
            Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);

            EntityBase labelEntityClone = labelEntity.Clone();
            labelEntityClone.ID = Guid.NewGuid();

            // Unlike the clipboard copy, any entity that supports data binding is unbound here,
            // whether bound or not.
            if (labelEntityClone.SupportsDataBinding)
            {
                ((IDataBoundEntity)labelEntityClone).Unbind();
            }

            if (zoneId.HasValue)
                region.AddLabelEntity(labelEntityClone, labelNumberToInsert, zoneId.Value);
            else
                region.AddLabelEntity(labelEntityClone, labelNumberToInsert);

            return labelEntityClone;
        }


        internal static CreatedEntity CloneAndAddShapeEntities(int labelSurfaceNumber, int labelNumberToInsert, List<EntityBase> selectedLabelEntities, Region region, EntityBase labelEntity, bool isLineMode)
        {
            EntityBase labelEntityClone = AddClonedLabelEntity(labelSurfaceNumber, labelNumberToInsert, region, labelEntity, isLineMode);
            // The zone is looked up again on the clone after insertion, so the CreatedEntity
            // records where the copy actually landed.
            Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntityClone);


            var createdShape = new CreatedEntity(region, labelEntityClone, labelNumberToInsert, zoneId);
            return createdShape;

        }

        public static AutoFitResult AutoSizeRichTextEntity(Region region, EntityBase labelObject, int labelNumber, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache)
        {
            // Zone items are reduced to the engine's own ZoneItem of dot bounds and type, and the
            // cache is handed through to the engine.
            var result =  PE.Renderers.AutoFit.AutoFitEngine.Instance.AutoSizeRichTextEntity(region, labelObject, labelNumber,
                zones.Select(x => new PE.Renderers.AutoFit.AutoFitEngine.ZoneItem(x.BoundsRect, x.Type)).ToList(), cache);
            return result;
        }

        /// <summary>
        /// Unlike AutoSizeRichTextEntity, no zones are passed to the engine.
        /// </summary>
        internal static AutoFitResult AutoSizeFixedRichTextEntity(Region region, EntityBase labelObject, int labelNumber, IDictionary<string, IList<AutoFitData>> cache)
        {
            var result = PE.Renderers.AutoFit.AutoFitEngine.Instance.AutoSizeFixedRichTextEntity(region, labelObject,
                labelNumber, cache);
            return result;
        }

        public static SizeF? GetSizePrintZoneForEntity(Region region, EntityBase labelObject, int labelNumber, IList<ZoneItem> zones)
        {
            RectangleF entityRect = GetEntityRect(region, labelObject, labelNumber);

            // A minimum intersection of 0 wide and 0.1 tall, in dots, discards zones that the
            // entity only touches or barely overlaps.
            ZoneItem zoneWithLargestIntersection = GetZoneWithLargestIntersection(zones, entityRect, new SizeF(0.0f, 0.1f));

            // The result is the zone's right and bottom edges converted to inches, not its width
            // and height: a zone at (100, 50) sized 200 by 100 dots yields the inch values of 300
            // and 150 dots.
            if (zoneWithLargestIntersection != null)
                return new SizeF((float)zoneWithLargestIntersection.BoundsRect.Right.DotsToInches(), (float)zoneWithLargestIntersection.BoundsRect.Bottom.DotsToInches()); //Convert to inches

            return null;
        }

        /// <summary>
        /// Bounds come from the entity's renderer in dots. For an entity inside a zone, they are
        /// rotated by the zone container's Rotation about the centre of the zone bounds converted
        /// to dots, so they compare with zone rectangles.
        /// </summary>
        private static RectangleF GetEntityRect(Region region, EntityBase labelObject, int labelNumber)
        {
            IRenderer renderer = RendererFactory.GetRenderer(labelObject.TypeId);

            RectangleF entityRect = renderer.CalculateBounds(labelObject);
            double rotAngle = 0;

            Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelObject);
            if (zoneId != null)
            {
                ZoneContainerEntity zoneContainer = region.GetZoneContainer(zoneId.Value, labelNumber, false);
                RectangleF zoneRect = zoneContainer.ZoneBounds.InchesToDots();
                double cx = zoneRect.X + zoneRect.Width / 2;
                double cy = zoneRect.Y + zoneRect.Height / 2;

                rotAngle = zoneContainer.Rotation;
                RotateTransform rotation = new RotateTransform(rotAngle, cx, cy);
                entityRect = rotation.TransformBounds(entityRect);
            }

            return entityRect;
        }

        /// <summary>
        /// Bisects the uniform scale in [0, 1] about the rotation centre to find the largest scale
        /// whose rotated result still fits inside bounds, stopping once the range is under 0.001 or
        /// after 1000 rounds. A rectangle that fits at full size returns in the first round,
        /// because min and max both become 1. Otherwise about ten halvings are needed, since 2^-10
        /// is about 0.00098. If no tried scale fits, RectangleF.Empty comes back.
        /// </summary>
        private static RectangleF ScaleRotatedBounds(RectangleF boundsToFit, RotateTransform rotation, RectangleF bounds)
        {
            double maxScale = 1.0;
            double minScale = 0;
            int count = 1000;
            RectangleF ret = RectangleF.Empty;

            double scale = maxScale;
            while (count > 0)
            {
                ScaleTransform st = new ScaleTransform(scale, scale, rotation.CenterX, rotation.CenterY);
                RectangleF rectToBeScaled = st.TransformBounds(boundsToFit);

                if (bounds.Contains(rotation.TransformBounds(rectToBeScaled)))
                {
                    //This scale works, but is it the best one?
                    if ((maxScale - minScale) < 0.001)
                    {
                        //We're done. This we can live with...It fits
                        return rectToBeScaled;
                    }

                    minScale = scale;
                    ret = rectToBeScaled; //Save off the best fit yet
                }
                else
                {
                    maxScale = scale;
                }

                if ((maxScale - minScale) < 0.001)
                {
                    //We're done. This we can live with...It fits
                    //In theory it is possible to fallback to the returned RectangleF.Empty
                    return ret;
                }

                //Cut it in half
                scale = minScale + (maxScale - minScale) / 2;

                count--;
            }

            return RectangleF.Empty;
        }

        /// <summary>
        /// Only printable zones count, compared through ContainsWithRound with 3; an empty list
        /// yields false.
        /// </summary>
        private static bool IsInZone(RectangleF entityRect, IEnumerable<ZoneItem> zones)
        {
            foreach (ZoneItem zoneItem in zones)
            {
                if (zoneItem.Type == CymeNia.LabelPartsDB.ZoneType.Printable)
                {
                    if (zoneItem.BoundsRect.ContainsWithRound(entityRect, 3)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the entity's top-left corner is tested. The first printable zone containing it sets
        /// zoneId, which stays unchanged when the result is false.
        /// </summary>
        private static bool IsAnchorPointInZone(RectangleF entityRect, IEnumerable<ZoneItem> zones, ref Guid zoneId)
        {
            foreach (ZoneItem zoneItem in zones)
            {
                if (zoneItem.Type == CymeNia.LabelPartsDB.ZoneType.Printable)
                {
                    //Check if the anchor point is in the zone
                    if (zoneItem.BoundsRect.Contains(entityRect.Location))
                    {
                        zoneId = zoneItem.Id;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Measures from the entity's top-left to each printable zone's top-left, so an entity at
        /// (3, 4) is 5 from a zone at the origin. Ties keep the earlier zone, and no printable zone
        /// gives Guid.Empty.
        /// </summary>
        private static Guid GetClosestZone(RectangleF entityRect, IEnumerable<ZoneItem> zones)
        {
            Guid zoneId = Guid.Empty;
            double minDistance = Double.MaxValue;
            foreach (ZoneItem zoneItem in zones)
            {
                if (zoneItem.Type == CymeNia.LabelPartsDB.ZoneType.Printable)
                {
                    //Find Euclidian distance between anchor point and the TL of the zone
                    double dX = entityRect.X - zoneItem.BoundsRect.X;
                    double dY = entityRect.Y - zoneItem.BoundsRect.Y;
                    double dXSq = Math.Pow(dX, 2.0);
                    double dYSq = Math.Pow(dY, 2.0);
                    double hyp = Math.Sqrt(dXSq + dYSq);

                    if (hyp < minDistance)
                    {
                        zoneId = zoneItem.Id;
                        minDistance = hyp;
                    }
                }
            }

            return zoneId;
        }

        private static ZoneContainerEntity GetZoneContainer(Guid zoneId, LabelContent labelContent)
        {
            return labelContent.LabelEntities.FindZoneContainer(zoneId);
        }

        /// <summary>
        /// Only printable zones are considered. The intersection works on a struct copy of
        /// BoundsRect and must be non-empty and at least minIntersection in each dimension. A
        /// strict greater-than keeps the earlier zone on equal areas, and the result is null when
        /// none qualify.
        /// </summary>
        public static ZoneItem GetZoneWithLargestIntersection(IList<ZoneItem> zones, RectangleF entityRect, SizeF minIntersection)
        {
            double maxArea = 0.0;
            ZoneItem ret = null;

            foreach (ZoneItem zoneItem in zones)
            {
                if (zoneItem.Type == CymeNia.LabelPartsDB.ZoneType.Printable)
                {
                    RectangleF intersection = zoneItem.BoundsRect;

                    intersection.Intersect(entityRect);

                    if (intersection.IsEmpty || intersection.Width < minIntersection.Width ||
                        intersection.Height < minIntersection.Height) continue;

                    double area = intersection.Width * intersection.Height;

                    if (area > maxArea)
                    {
                        ret = zoneItem;
                        maxArea = area;
                    }
                }
            }

            return ret;
        }

        private static bool IsEntityTopLeftIsOutOfPrintableZone(ZoneItem parentZone, RectangleF entityRect)
        {
            // True only when a zone is given and the entity's left and top are not less than the
            // zone's left and top; a null zone gives false.
            return parentZone != null && !(entityRect.Left < parentZone.BoundsRect.Left) && !(entityRect.Top < parentZone.BoundsRect.Top);
        }

        private static void DeleteDuplicateLines(List<CreatedEntity> listCreatedTemplateItems)
        {
            // Makes one LabelContentHelper.DeleteDuplicateLines call per distinct region, each
            // with that region's created entities.
            IEnumerable<IGrouping<Region, CreatedEntity>> groupedByRegion = listCreatedTemplateItems.GroupBy(x => x.Region);

            foreach (IGrouping<Region, CreatedEntity> group in groupedByRegion)
            {
                Region region = group.Key;
                IEnumerable<EntityBase> entities = group.Select(x => x.LabelEntity);

                CymeNia.DataProviders.LabelContentHelper.DeleteDuplicateLines(region, entities);
            }
        }

        private static void AddBackgroundImageToDesign(Design design, LabelPartInfo partInfo, string backgroundImage)
        {
            if (!string.IsNullOrEmpty(backgroundImage))
                throw new NotSupportedException();
        }

        private static void RemoveBackgroundImageFromDesign(Design design)
        {
            // Union drops regions that appear in both lists under the type's equality, so such a
            // region is visited once.
            List<Region> allRegions = design.Regions.Union(design.TemplateRegions).ToList();
            foreach (Region region in allRegions)
            {
                // The matching entities are copied to a list first, so removing them does not
                // change the sequence being enumerated.
                foreach (EntityBase entity in region.LabelEntities.Where(e => e.IsPreprintedGraphic()).ToList())
                {
                    region.RemoveLabelEntity(entity);
                }
            }

            // Starts true, so the template list is cleared when the design has no template regions
            // or all of them are left without label contents. If one region still has content,
            // every template region is kept, empty ones included.
            bool hadNoLabelContentLeft = true;

            foreach (Region region in design.TemplateRegions)
            {
                region.RemoveEmptyLabelContents(Enumerable.Range(0, region.LabelContents.Count), false);
                if (region.LabelContents.Count > 0)
                    hadNoLabelContentLeft = false;
            }

            if (hadNoLabelContentLeft)
                design.TemplateRegions.Clear();
        }
    }
}
