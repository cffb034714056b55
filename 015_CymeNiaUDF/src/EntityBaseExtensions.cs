/*
 * Extension methods that read and remove flags kept in an entity's typed dynamic-property stores
 * (boolean, string, int and double), convert bounds, and find related entities in the same region:
 * mirror-linked text, barcode human-readable text, object copies, fixed data sets and template
 * siblings. Most readers first test whether the entity is an EntityWithDynamicProperties. When it
 * isn't, or the key is absent, they return a neutral default (false, 0, an empty string,
 * Guid.Empty or an empty sequence), so they can be called on any entity. Mirror links are kept as
 * one comma-separated string of GUIDs, which GetMirrorLinkedEntityIds parses and
 * RemoveMirrorLinkedEntityId rewrites. EntityFactory builds a new entity from a tool type id and
 * stamps that id on it as ShapeTypeId.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF
{
    public static class EntityBaseExtensions
    {
        public static RectangleF GetBounds(this EntityBase entity)
        {
            // Position is the top-left corner; Width and Height are doubles narrowed to float, so
            // a later SetBounds round trip keeps only float precision.
            return new RectangleF(entity.Position, new SizeF((float)entity.Width, (float)entity.Height));
        }

        public static RectangleF GetBoundsInDots(this EntityBase entity)
        {
            // Treats the GetBounds rectangle as inches and scales it with the InchesToDots
            // rectangle extension.
            return entity.GetBounds().InchesToDots();
        }

        public static void SetBounds(this EntityBase entity, RectangleF value)
        {
            // Inverse of GetBounds: location, width and height are copied from the rectangle, and
            // the floats widen back to the entity's double sizes.
            entity.Position = value.Location;
            entity.Width = value.Width;
            entity.Height = value.Height;
        }

        public static IEnumerable<int> GetLabelNumbers(this IEnumerable<EntityBase> entities)
        {
            // A HashSet drops duplicates, so entities on labels 1,2 and 2,3 yield {1,2,3}; the
            // set's order is not defined, and empty input yields an empty set.
            var list = new HashSet<int>();
            foreach (var entity in entities)
            {
                // Each element of Contents is cast to LabelContent by the foreach, so every
                // content must be one.
                foreach (LabelContent content in entity.Contents)
                {
                    list.Add(content.LabelNumber);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns all entities excluding the ones that are wiremarked generated
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public static IEnumerable<EntityBase> GetOriginalEntities(this IEnumerable<EntityBase> entities)
        {
            // Filled eagerly, so the result is a snapshot that later changes to the source
            // sequence do not affect.
            List<EntityBase> originalEntities = new List<EntityBase>();
            foreach (EntityBase src in entities)
            {
                // Only rich text entities can be filtered out; every other entity type is kept.
                if (src is RichTextEntity richTextEntity)
                {
                    //use this extension method to decide if the entity should be included in the collection
                    if (!((RichTextEntity)richTextEntity).IsWiremarkGenerated())
                    {
                        originalEntities.Add((RichTextEntity)richTextEntity);
                    }
                }
                else
                {
                    originalEntities.Add(src);
                }
            }
            return originalEntities;
        }

        public static IEnumerable<int> Find(this EntityBase source, string value)
        {
            // The value is checked before the source, so a call that fails both checks reports
            // "value".
            if (!value.IsValid())
                throw new ArgumentNullException("value");
            if (source == null)
                throw new ArgumentNullException("source");
            // The default search ignores case.
            return source.Find(value, false);
        }

        public static IEnumerable<int> Find(this EntityBase source, string value, bool matchCase)
        {
            if (!value.IsValid())
                throw new ArgumentNullException("value");
            if (source == null)
                throw new ArgumentNullException("source");
            // Only rich text entities are searched; any other entity type yields an empty list
            // rather than an exception.
            return source is RichTextEntity ? Extensions.RichTextEntityExtensions.IndicesOf((source as RichTextEntity), value, matchCase) : new List<int>();
        }

        /// <summary>
        /// Checks if the given entity should maintain aspect ratio
        /// </summary>
        /// <param name="source">the entity to be checked</param>
        /// <returns>returns whether the entity should maintain aspect ratio</returns>
        public static bool IsMaintainAspectRatio(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties ewdp))
                return false;
            // Both the key and a true value are needed; a missing key returns false without
            // calling GetBoolProperty.
            if (ewdp.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE") && ewdp.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE"))
                return true;
            return false;
        }

        /// <summary>
        /// Check if the given entity should have recoloring prevented
        /// </summary>
        /// <param name="source">the entity to be checked</param>
        /// <returns></returns>
        public static bool PreventRecoloring(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties ewdp))
                return false;
            // Same rule as the aspect-ratio flag: only a present key holding true returns true.
            if (ewdp.ContainsBooleanPropertyKey("PREVENT_RECOLORING") && ewdp.GetBoolProperty("PREVENT_RECOLORING"))
                return true;
            return false;
        }

        public static bool IsImageCentered(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsBooleanPropertyKey("CENTER_IMAGE") && ewdp.GetBoolProperty("CENTER_IMAGE"))
                return true;
            return false;
        }
        public static bool IsPreprintedGraphic(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsBooleanPropertyKey("IsPrePrintedImage") && ewdp.GetBoolProperty("IsPrePrintedImage"))
                return true;
            return false;
        }
        public static bool IsDynamicallyGeneratedImageInErrorState(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsBooleanPropertyKey("DynamicallyGeneratedImageHasError") && ewdp.GetBoolProperty("DynamicallyGeneratedImageHasError"))
                return true;
            return false;
        }
        public static void RemoveIsDynamicallyGeneratedImageInErrorState(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsBooleanPropertyKey("DynamicallyGeneratedImageHasError"))
            {
                // Only the boolean store is touched, and only when the key exists, so calling this
                // on an entity without the flag does nothing.
                ewdp.RemoveBoolProperty("DynamicallyGeneratedImageHasError");
            }
        }
        public static string GetDynamicallyGeneratedImageErrorStateEnum(this EntityBase source)
        {
            string result = string.Empty;
            if (!(source is EntityWithDynamicProperties))
                return result;
            var ewdp = source as EntityWithDynamicProperties;
            // The error-state value lives in the string store; an absent key leaves the result as
            // an empty string.
            if (ewdp.ContainsStringPropertyKey("DynamicallyGeneratedImageErrorStateEnum"))
            {
                result = ewdp.GetStringProperty("DynamicallyGeneratedImageErrorStateEnum");
            }
            return result;
        }
        public static void RemoveDynamicallyGeneratedGraphicErrorStateEnum(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsStringPropertyKey("DynamicallyGeneratedImageErrorStateEnum"))
            {
                // Clears only the string-store key, leaving the boolean error flag handled by
                // RemoveIsDynamicallyGeneratedImageInErrorState.
                ewdp.RemoveStringProperty("DynamicallyGeneratedImageErrorStateEnum");
            }
        }
        public static bool IsFrame(this EntityBase source)
        {
            // Two exact names match, plus any name containing "Border"; Contains is ordinal and
            // case-sensitive, so "TopBorder" matches but "border" does not.
            if (source.Name == "RoundedRectangleFrame"
                || source.Name == "RectangleFrame"
                || source.Name.Contains("Border"))
            {
                return true;
            }
            return false;
        }
        public static bool HasPickList(this EntityBase source)
        {
            bool result = false;
            if (!(source is EntityWithDynamicProperties))
                return result;
            var ewdp = source as EntityWithDynamicProperties;
            // The stored boolean is returned as is, so a key holding false gives false.
            if (ewdp.ContainsBooleanPropertyKey("HAS_PICKLIST"))
            {
                result = ewdp.GetBoolProperty("HAS_PICKLIST");
            }
            return result;
        }
        public static bool IsPlaceholder(this EntityBase source)
        {
            bool result = false;
            if (!(source is EntityWithDynamicProperties))
                return result;
            var ewdp = source as EntityWithDynamicProperties;
            // The key comes from DynamicPropertyConstants rather than a literal.
            if (ewdp.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder))
            {
                return ewdp.GetBoolProperty(DynamicPropertyConstants.Placeholder);
            }
            return result;
        }

        public static bool IsPlaceholderOrHasPickList(this EntityBase entity)
        {
            // Short-circuits, so HasPickList runs only when the entity is not a placeholder.
            return entity.IsPlaceholder() || entity.HasPickList();
        }

        public static bool IsCopiedToAllLabels(this EntityBase source)
        {
            if ((source is EntityWithDynamicProperties))
            {
                // The flag is read from the boolean store, which is why
                // RemoveObjectCopiedPropertiesFromEntity also clears it there.
                if (((EntityWithDynamicProperties)source).ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    return ((EntityWithDynamicProperties)source).GetBoolProperty("CopyToAllLabels");
                }
            }
            return false;
        }

        public static bool HasMirrorLinkedEntitiesKey(this EntityBase source)
        {
            // Tests only that the key exists, so a present but empty list still returns true.
            if (source is EntityWithDynamicProperties ewdp && ewdp.ContainsStringPropertyKey("MirrorLinksToEntities"))
                return true;
            return false;
        }

        public static bool HasMirroredEntitiyFlagSideKey(this EntityBase source)
        {
            if (source is EntityWithDynamicProperties ewdp && ewdp.ContainsIntPropertyKey("MirroredEntityFlagSide"))
                return true;
            return false;
        }

        public static IEnumerable<Guid> GetMirrorLinkedEntityIds(this EntityBase source)
        {
            if (!HasMirrorLinkedEntitiesKey(source))
                return Enumerable.Empty<Guid>();
            // RemoveEmptyEntries skips blank pieces, so "a,,b," yields two ids; Guid.Parse throws
            // on any malformed piece, and because Select is lazy the exception appears while
            // enumerating, not at the call.
            return ((EntityWithDynamicProperties)source).GetStringProperty("MirrorLinksToEntities").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse);
        }

        public static int GetMirroredSide(this EntityBase source)
        {
            // A missing key returns 0, which cannot be told apart from a stored side of 0.
            if (!HasMirroredEntitiyFlagSideKey(source))
                return 0;
            return ((EntityWithDynamicProperties)source).GetIntProperty("MirroredEntityFlagSide");
        }

        public static double GetMirrorLinkedRotation(this EntityBase source)
        {
            // The rotation comes from the double store and defaults to 0 when absent.
            if (source is EntityWithDynamicProperties ewdp && ewdp.ContainsDoublePropertyKey("RotationForLinkedEntity"))
                return ewdp.GetDoubleProperty("RotationForLinkedEntity");
            return 0;
        }        

        public static bool HasFormatLinkedEntityKey(this EntityBase source)
        {
            if (source is EntityWithDynamicProperties ewdp && ewdp.ContainsBooleanPropertyKey("FormatLinkedToEntitiesKey"))
                return true;
            return false;
        }

        public static bool IsFormatLinkedEntity(this EntityBase source)
        {
            // Needs the key and a true value; a key holding false returns false.
            if (!HasFormatLinkedEntityKey(source))
                return false;
            return ((EntityWithDynamicProperties)source).GetBoolProperty("FormatLinkedToEntitiesKey");
        }

        public static IEnumerable<Guid> RemoveMirrorLinkedEntityId(this EntityBase source, Guid idToRemove)
        {
            if (!HasMirrorLinkedEntitiesKey(source))
                return Enumerable.Empty<Guid>();
            // ToList parses every id now, so a malformed id throws here, before anything is
            // written back.
            List<Guid> existingIds = ((EntityWithDynamicProperties)source).GetStringProperty("MirrorLinksToEntities").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
            // List.Remove drops only the first match: removing A from "A,B,A" leaves "B,A"; an id
            // that is not present leaves the list as it was, but it is still written back.
            existingIds.Remove(idToRemove);

            // Guids are rejoined with commas and no spaces; removing the last id writes an empty
            // string, so the key remains and HasMirrorLinkedEntitiesKey still returns true while
            // GetMirrorLinkedEntityIds yields nothing.
            string idsForProperty = String.Join(",", existingIds);
            ((EntityWithDynamicProperties)source).SetProperty("MirrorLinksToEntities", idsForProperty);

            return existingIds;
        }

        /// <summary>
        /// Checks if the entity has any mirror linked entities and updates those
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>Returns the collection of entis that were updated</returns>
        public static IEnumerable<RichTextEntity> UpdateValueForMirrorLinkedEntities(this EntityBase entity)
        {
            List<RichTextEntity> linkedEntitesMatched = new List<RichTextEntity>();
            // Only rich text sources are copied to their mirrors; for any other entity an empty
            // list is returned.
            if (!(entity is RichTextEntity)) return linkedEntitesMatched;

            var mirroredEntitiesMatched = entity.ParentRegion.GetAllMirrorLinkedEntities(entity);
            foreach (var mirroredEntity in mirroredEntitiesMatched)
            {
                if (mirroredEntity is RichTextEntity MirroredEntity)
                {
                    // Each mirror receives the result of Clone rather than the source's own Value
                    // reference, and only the width is copied, so each mirror keeps its own
                    // position and height.
                    MirroredEntity.Value = ((RichTextEntity)entity).Value.Clone();
                    MirroredEntity.Width = entity.Width;
                    // The returned list holds exactly the mirrors that were changed, so the caller
                    // can act on them.
                    linkedEntitesMatched.Add(MirroredEntity as RichTextEntity);
                }
            }
            return linkedEntitesMatched;
        }

        public static void SetMirroredEntityReadonly(this EntityWithDynamicProperties entity, bool isReadOnly)
        {
            //update the mirrored entities text readonly
            RichTextEntity[] mirroredEntities = entity.ParentRegion.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID)).ToArray();
            foreach (var mirroredEntity in mirroredEntities)
                mirroredEntity.IsReadOnly = isReadOnly;
        }

        public static bool HasFixedDataSetKey(this EntityBase source)
        {
            return source is EntityWithDynamicProperties ewdp && ewdp.ContainsStringPropertyKey("FixedDataSet");
        }

        public static string GetFixedDataSetKey(this EntityBase source)
        {
            // An entity without the key returns an empty string rather than null.
            if (!HasFixedDataSetKey(source))
                return string.Empty;

            return ((EntityWithDynamicProperties)source).GetStringProperty("FixedDataSet");
        }

        public static IEnumerable<EntityWithDynamicProperties> GetFixedDataSet(this EntityBase source)
        {
            // Entities without a fixed data set key get an empty sequence, not a lookup.
            if (!HasFixedDataSetKey(source))
                return Enumerable.Empty<EntityWithDynamicProperties>();

            //if fixed data set key retrun true, then other labels for the entities will have this fixed data set key as well.
            var fixedDataSetEntities =
                source.Contents.First().LabelEntities.Where(e => HasFixedDataSetKey(e))
                .Where(e => e.GetFixedDataSetKey() == source.GetFixedDataSetKey()).OfType<EntityWithDynamicProperties>();
            return fixedDataSetEntities;
        }

        public static bool HasIsAppDefaultTextKey(this EntityBase source)
        {
            return source is EntityWithDynamicProperties ewdp && ewdp.ContainsStringPropertyKey("IsAppDefaultText");
        }

        public static bool HasHumanReadableEntities(this EntityBase entity)
        {
            // Only barcodes own human-readable entities; anything else returns false.
            if (!(entity is BarcodeEntity barcodeEntity))
                return false;

            var result = barcodeEntity.HasHumanReadableEntities();

            return result;
        }

        public static bool HasHumanReadableEntities(this BarcodeEntity entity)
        {
            // A null list and an empty list both count as having no human-readable entities.
            if (entity.HumanReadableEntities == null || !(entity.HumanReadableEntities.Count > 0))
                return false;

            return true;
        }

        public static IEnumerable<RichTextEntity> GetAllHumanReadableEntities(this BarcodeEntity entity)
        {
            if (!entity.HasHumanReadableEntities())
                return Enumerable.Empty<RichTextEntity>();

            // Human-readable entities are stored as IDs and resolved against the region's
            // non-container rich text entities; the result follows region order, not the order of
            // the ID list.
            var hriEntitiesInBarcode = entity.ParentRegion.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(e => entity.HumanReadableEntities.Contains(e.ID)).ToList();

            return hriEntitiesInBarcode;
        }

        public static IEnumerable<RichTextEntity> GetAllHumanReadableEntities(this EntityBase entity)
        {
            // Non-barcode entities give an empty sequence, so callers can pass any entity.
            if (!(entity is BarcodeEntity barcodeEntity))
                return Enumerable.Empty<RichTextEntity>();

            var result = barcodeEntity.GetAllHumanReadableEntities();

            return result;
        }

        public static IEnumerable<DeletedEntity> GetHumanReadableEntitiesToDelete(this EntityBase entity, Region region)
        {
            List<DeletedEntity> entitiesToDelete = new List<DeletedEntity>();
            if (!(entity is BarcodeEntity barcodeEntity)) return entitiesToDelete;

            var allHRIEntities = barcodeEntity.GetAllHumanReadableEntities();
            foreach (RichTextEntity entityToDelete in allHRIEntities)
            {
                // The label number comes from the first content in the given region that holds the
                // entity, or 0 when none does, while the DeletedEntity records the entity's own
                // ParentRegion.
                var contentFound = region.LabelContents.FirstOrDefault(c => c.LabelEntities.Contains(entityToDelete));
                var labelNumber = contentFound != null ? contentFound.LabelNumber : 0;
                var deletedEntity = new DeletedEntity(entityToDelete, entityToDelete.ParentRegion, labelNumber);
                entitiesToDelete.Add(deletedEntity);
            }

            return entitiesToDelete;
        }

        public static bool IsEntityObjectCopyAcrossZones(this EntityBase source)
        {
            // The key must exist and hold a non-empty string; an id that does not parse still
            // counts here, though GetAcrossZonesObjectCopyId returns Guid.Empty for it.
            if (source is EntityWithDynamicProperties ewdp && ewdp.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey") && !string.IsNullOrEmpty(ewdp.GetStringProperty("AcrossZonesObjectCopyIdKey")))
                return true;
            return false;
        }

        public static Guid GetAcrossZonesObjectCopyId(this EntityBase source)
        {
            var result = Guid.Empty;
            if (!(source is EntityWithDynamicProperties))
                return result;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey"))
            {
                var objectCopyId = ewdp.GetStringProperty("AcrossZonesObjectCopyIdKey");
                if (!string.IsNullOrEmpty(objectCopyId))
                    Guid.TryParse(objectCopyId, out result);
            }
            return result;
        }


        public static bool IsEntityObjectCopied(this EntityBase source)
        {
            // Needs a present, non-empty set id; the string need not parse as a Guid.
            if (source is EntityWithDynamicProperties ewdp && ewdp.ContainsStringPropertyKey("ObjectCopiedSetIdKey") && !string.IsNullOrEmpty(ewdp.GetStringProperty("ObjectCopiedSetIdKey")))
                return true;
            return false;
        }

        //Check if the entity is object copied using All Labels and All Labels every X.
        public static bool IsEntityObjectCopiedToAllOrX(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return false;

            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsStringPropertyKey("ObjectCopyLayoutType") && !string.IsNullOrEmpty(ewdp.GetStringProperty("ObjectCopyLayoutType")))
            {
                var objectCopyLayoutType = ewdp.GetStringProperty("ObjectCopyLayoutType");
                // The stored string is compared with the enum member names exactly, so the
                // comparison is case-sensitive.
                if (objectCopyLayoutType == ObjectCopyLayoutType.AllLabels.ToString() || objectCopyLayoutType == ObjectCopyLayoutType.AllLabelsEveryX.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        public static bool GetObjectCopiedId(this EntityBase source, out Guid objectCopyId)
        {
            objectCopyId = Guid.Empty;
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsStringPropertyKey("ObjectCopiedSetIdKey"))
            {
                var objectCopiedId = ewdp.GetStringProperty("ObjectCopiedSetIdKey");
                // Returns true only when the key exists and parses; otherwise objectCopyId stays
                // Guid.Empty.
                return Guid.TryParse(objectCopiedId, out objectCopyId);

            }
            return false;
        }

        public static bool GetObjectCopiedLayoutType(this EntityBase source, out string objectCopyLayoutType)
        {
            objectCopyLayoutType = string.Empty;
            if (!(source is EntityWithDynamicProperties))
                return false;

            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsStringPropertyKey("ObjectCopyLayoutType"))
            {
                // Returns true whenever the key exists, even when it holds an empty string.
                objectCopyLayoutType = ewdp.GetStringProperty("ObjectCopyLayoutType");
                return true;
            }

            return false;
        }

        public static bool IsShapeTransparent(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsBooleanPropertyKey("IsTransparentShapeProperty"))
            {
                // The stored boolean is returned directly when the key exists.
                return ewdp.GetBoolProperty("IsTransparentShapeProperty");
            }
            return false;
        }

        public static bool GetObjectCopiedLayoutType(this EntityBase source, out ObjectCopyLayoutType? objectCopyLayoutType)
        {
            objectCopyLayoutType = null;
            // Overloads differ only by the out parameter type, so callers pick one by declaring a
            // string or an ObjectCopyLayoutType? variable.
            if (!(source is EntityWithDynamicProperties ewdp && ewdp.ContainsStringPropertyKey("ObjectCopyLayoutType"))) return false;
            ObjectCopyLayoutType localObjectCopyLayoutType;
            // The TryParse result is ignored: an unparsable value still returns true, and the
            // output is the enum's zero value, default(ObjectCopyLayoutType).
            Enum.TryParse<ObjectCopyLayoutType>(ewdp.GetStringProperty("ObjectCopyLayoutType"), out localObjectCopyLayoutType);
            objectCopyLayoutType = localObjectCopyLayoutType;
            return true;
        }

        /// <summary>
        /// Every object-copy key is removed through the string-property store, and
        /// "CopyToAllLabels", which IsCopiedToAllLabels reads as a boolean property, is also
        /// removed from the boolean-property store.
        /// </summary>
        public static void RemoveObjectCopiedPropertiesFromEntity(this EntityBase entity)
        {
            if (!(entity is EntityWithDynamicProperties))
                return;
            var edwp = entity as EntityWithDynamicProperties;
            edwp.RemoveStringProperty("ObjectCopiedSetIdKey");
            edwp.RemoveStringProperty("ObjectCopyLayoutType");
            edwp.RemoveStringProperty("ObjectCopyStepNumber");
            edwp.RemoveStringProperty("CopyToAllLabels");
            // The boolean copy of CopyToAllLabels is removed only when the key is present.
            if (edwp.ContainsBooleanPropertyKey("CopyToAllLabels"))
                edwp.RemoveBoolProperty("CopyToAllLabels");
        }

        public static bool IsLinked(this EntityBase eb)
        {
            // Short-circuits, so the across-zones check runs only when the region does not report
            // the entity as linked.
            return eb.ParentRegion.IsLabelEntityLinked(eb) || eb.IsEntityObjectCopyAcrossZones();
        }

        public static int GetStepNumber(this IList<EntityBase> entities)
        {
            // Needs at least two entities, each with a content; only the first content of the
            // first two is used.
            LabelContent firstLabel = entities[0].Contents.FirstOrDefault();
            LabelContent nextLabel = entities[1].Contents.FirstOrDefault();
            // Label 3 followed by label 7 gives a step of 4; if the second entity sits on an
            // earlier label, the step is negative.
            int stepNumber = nextLabel.LabelNumber - firstLabel.LabelNumber;
            return stepNumber;
        }

        public static bool GetObjectCopiedStepNumber(this EntityBase source, out int? objectCopyStepNumber)
        {
            objectCopyStepNumber = null;
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsStringPropertyKey("ObjectCopyStepNumber"))
            {
                var objectStepNumber = ewdp.GetStringProperty("ObjectCopyStepNumber");
                int localStepNumber;
                // The result is true whenever the key exists: "5" gives 5, and "abc" gives true
                // with a null step.
                objectCopyStepNumber = int.TryParse(objectStepNumber, out localStepNumber) ? (int?)localStepNumber : null;
                return true;
            }

            return false;
        }

        public static List<EntityBase> GetRelatedCopiedObjects(this EntityBase source)
        {
            var result = new List<EntityBase>();
            bool isEntityCopiedAcrossZones = source.IsEntityObjectCopyAcrossZones();
            if (!isEntityCopiedAcrossZones) return result;
            var copyObjectDataSchemeId = source.GetAcrossZonesObjectCopyId();
            // Without this guard, an id that does not parse would become Guid.Empty and match
            // every region entity that has no across-zones id.
            if (copyObjectDataSchemeId == Guid.Empty) return result;
            result = source.ParentRegion.LabelEntities
                                            .ToList().Where(le => le.GetAcrossZonesObjectCopyId() == copyObjectDataSchemeId && le.ID != source.ID)
                                            .ToList();
            return result;
        }

        public static bool IsDateTimeEntity(this EntityBase source, Design design)
        {
            // Non-data-bound entities and a null design both give false before any lookup.
            if (!(source is IDataBoundEntity dataBoundEntity) || design == null)
            {
                return false;
            }
            var dataScheme = design.GetDataScheme(dataBoundEntity.DataSchemeId);
            // An unknown scheme id gives null, which the null check turns into false.
            if (dataScheme != null && dataScheme.TypeId.Equals(CymeNia.UDF.Databinding.BoundDataTypeGuids.DateTimeData))
            {
                return true;
            }
            return false;
        }

        public static bool IsIncrementedDateTimeEntity(this EntityBase source, Design design)
        {
            if (!(source is IDataBoundEntity dataBoundEntity) || design == null)
            {
                return false;
            }
            var dataScheme = design.GetDataScheme(dataBoundEntity.DataSchemeId);
            if (dataScheme != null && dataScheme.TypeId.Equals(CymeNia.UDF.Databinding.BoundDataTypeGuids.DateTimeData))
            {
                // Only a DateTimeDataAdapter carries increments; any other adapter, or none,
                // returns false.
                var dateTimeAdapter = dataScheme?.DataAdapter as CymeNia.UDF.Databinding.DateTimeData.DateTimeDataAdapter;
                if (dateTimeAdapter == null)
                {
                    return false;
                }

                // Counts as incremented when at least one increment is defined.
                return dateTimeAdapter.DateTimeIncrements.Any();
            }
            return false;
        }

        /// <summary>
        /// This method checks if the passsed in entity "is wiremarking generated"
        /// </summary>
        /// <param name="source">the entity which needs to be checked</param>
        /// <returns>whether the passed in entity is wiremarking generated</returns>

        public static bool IsWiremarkGenerated(this EntityBase source)
        {
            // Only rich text entities can be wiremark generated; every other type returns false.
            if (source is RichTextEntity richTextEntity)
            {
                return richTextEntity.IsWiremarkGenerated();
            }
            return false;
        }

        /// <summary>
        /// This extension method checks if the provided entity is the first placeholder/picklist entity with a non-empty default value
        /// </summary>
        /// <param name="entityBase">The entity that is to be checked</param>
        /// <returns>
        /// True, if the first label entity has a non-empty default value and entity is a placeholder/picklist.
        /// False, if either the first label entity does not have a non-empty default value or entity is not a placeholder/picklist
        /// </returns>
        public static bool IsFirstPlaceholderPickListEntityWithNonEmptyDefaultValue(this EntityBase entityBase)
        {
            // The null-conditional makes a null entity return false; both the template-default
            // test and the placeholder or pick-list test must pass.
            if (entityBase?.IsTemplateEntityWithDefaultValue() == true && entityBase.IsPlaceholderOrHasPickList())
            {
                if (entityBase is RichTextEntity richTextEntity)
                {
                    // A rich text entity with empty text, or an empty image, has no real default
                    // value to count.
                    if (string.IsNullOrEmpty(richTextEntity.Value.Text))
                    {
                        return false;
                    }
                }
                else if (entityBase is ImageEntity imageEntity)
                {
                    if (imageEntity.IsEmpty)
                    {
                        return false;
                    }
                }

                // Siblings are all region entities that share the same TemplatePrototype, and this
                // entity is one of them.
                var relatedEntitiesLocal = entityBase.ParentRegion.LabelEntities.Where(e => e.TemplatePrototype == entityBase.TemplatePrototype).ToList();
                // First throws when the entity has no contents, so at least one is required;
                // ordering picks the lowest label number.
                var firstLabelNumber = entityBase.Contents.OrderBy(lc => lc.LabelNumber).First().LabelNumber;
                foreach (var entity in relatedEntitiesLocal)
                {
                    var relatedEntityFirstLabelNumber = entity.Contents.OrderBy(lc => lc.LabelNumber).First().LabelNumber;
                    // Strict less-than means the entity itself and ties on the same label do not
                    // disqualify it; an entity on label 2 with a sibling on label 1 returns false.
                    if (relatedEntityFirstLabelNumber < firstLabelNumber)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static bool IsBoundsLockedEntity(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties))
                return false;
            var ewdp = source as EntityWithDynamicProperties;
            if (ewdp.ContainsBooleanPropertyKey("IsBoundsLocked"))
            {
                // A present key holding false leaves the entity unlocked.
                return ewdp.GetBoolProperty("IsBoundsLocked");
            }
            return false;
        }

        public static double GetRightBound(this EntityBase source)
        {
            // The four bound getters differ only in the double-store key they pass to
            // GetBoundsForLockedEntity.
            return source.GetBoundsForLockedEntity("RightBounds");
        }

        public static double GetLeftBound(this EntityBase source)
        {
            return source.GetBoundsForLockedEntity("LeftBounds");
        }

        public static double GetTopBound(this EntityBase source)
        {
            return source.GetBoundsForLockedEntity("TopBounds");
        }

        public static double GetBottomBound(this EntityBase source)
        {
            return source.GetBoundsForLockedEntity("BottomBounds");
        }

        private static double GetBoundsForLockedEntity(this EntityBase source, string BoundsDynamicPropertyKey)
        {
            double result = 0;
            if (!(source is EntityWithDynamicProperties))
                return result;

            var ewdp = source as EntityWithDynamicProperties;
            // A stored bound counts only while the lock flag is true, so an unlocked entity
            // reports 0 even when a bound value is stored.
            if (ewdp.IsBoundsLockedEntity() && ewdp.ContainsDoublePropertyKey(BoundsDynamicPropertyKey))
            {
                result = ewdp.GetDoubleProperty(BoundsDynamicPropertyKey);
            }
            return result;
        }
    }

    public static class EntityFactory
    {
        /// <summary>
        /// Guid.Parse accepts any standard Guid format and throws FormatException on a malformed
        /// string.
        /// </summary>
        public static EntityBase GetLabelObject(string toolTypeId)
        {
            return GetLabelObject(Guid.Parse(toolTypeId));
        }

        public static EntityBase GetLabelObject(Guid toolTypeId)
        {
            EntityBase result;
            // Guid.ToString gives lower-case "D" text, so it is upper-cased to match the case
            // labels whatever the input's case.
            switch (toolTypeId.ToString().ToUpperInvariant())
            {
                case "CFBE4EB0-037B-11DE-8C30-0800200C9A66":
                    result = new RichTextEntity();
                    break;
                case "006A4243-C44E-47D3-86E4-690ADD99A87E":
                    result = new ImageEntity();
                    break;
                case "013E87E5-604E-4E45-A7A4-F12DCC08DCA3":
                    result = new LineEntity();
                    break;
                case "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6":
                    result = new RectangleEntity();
                    break;
                case "3ED3AD31-8011-4D20-B127-51BC56A0BED3":
                case "1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC":
                case "DB2F95AB-B60D-4708-A8B3-2D4D35C5429D":
                case "DED16C30-0089-450D-A63A-9FFCB1DDE14E":
                // The shape tools (triangle, square, circle, ellipse, diamond, cross, prohibited
                // circle, rounded rectangle) draw polylines too.
                case "62A6B413-AABA-4BEB-AEDB-157C2D4FC92C":
                case "C01BD149-5545-42E4-B1BA-F1D6A3F9286B":
                case "42E4C69D-05E6-4FA1-9935-E4B3BDCD35F6":
                case "B189B123-0199-4ECA-9824-A3EB05D939B4":
                case "278185D4-8DD1-4630-A917-D7E67B726543":
                case "E1C551BA-305D-4561-8DED-171ECCD97F23":
                case "3DE89CB2-E954-4C73-B82B-6112C4E17824":
                case "319EB7FC-6DF1-4B24-867E-E1A7C7209921":
                    // Many tool ids build the same PolyPolyLineEntity class, so only the
                    // ShapeTypeId set below tells those entities apart.
                    result = new PolyPolyLineEntity();
                    break;
                case "9CA4BBBE-7CF5-441B-984D-BF378F122262":
                    result = new BarcodeEntity();
                    break;
                case "71240D61-B38D-4DC4-92BB-25AA34E9F5ED":
                    result = new GroupEntity();
                    break;
                case "43186070-E858-4A40-AFBC-25245C4823F6":
                    result = new ZoneContainerEntity();
                    break;
                default:
                    // An unknown id returns null rather than throwing, and no ShapeTypeId is set.
                    result = null;
                    break;
            }
            if (result != null)
                result.ShapeTypeId = toolTypeId;
            return result;
        }
    }
}
