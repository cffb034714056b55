using CymeNia.UDF;
using System.Collections.Generic;
using System.Linq;
using Region = CymeNia.UDF.Region;

namespace CymeNia.DataProviders
{
    public class LabelContentHelper
    {
        /// <summary>
        /// Checks every Line Item in the Region for 2 RichTextEntity items with the same Line Number.
        /// Used for Logo on one side and Mixed DB Items on the other.
        /// Also used when the Logo is applied Sequentially - The RichTextEntity should be First in the collection - refer to ZoneContainerLogic.CopyZoneContainer and Logo.LogoHelper.ApplyImageToLabelContent for more details
        /// </summary>
        /// <param name="newObjects"></param>
        /// <returns>List of entities to discard</returns>
        public static IList<DeletedEntity> DeleteDuplicateLines(IEnumerable<EntityBase> newObjects)
        {
            var result = new List<DeletedEntity>();

            // Entities without a parent region are skipped and add nothing to the result.
            foreach (var newEntity in newObjects)
            {
                var region = newEntity.ParentRegion;
                if (region != null)
                    result.AddRange(DeleteDuplicateLines(region, [newEntity]));
            }

            return result;
        }

        /// <summary>
        /// Checks every Line Item in the Region for 2 RichTextEntity items with the same Line Number.
        /// Used for Logo on one side and Mixed DB Items on the other.
        /// Also used when the Logo is applied Sequentially - The RichTextEntity should be First in the collection - refer to ZoneContainerLogic.CopyZoneContainer and Logo.LogoHelper.ApplyImageToLabelContent for more details
        /// </summary>
        /// <param name="region"></param>
        /// <param name="newObject"></param>
        /// <returns>List of entities to discard</returns>
        public static IList<DeletedEntity> DeleteDuplicateLines(Region region, EntityBase newObject)
        {
            return DeleteDuplicateLines(region, [newObject]);
        }

        /// <summary>
        /// An existing rich text line sharing a line number with a new one in the same zone is
        /// removed; the new one is kept.
        /// </summary>
        public static IList<DeletedEntity> DeleteDuplicateLines(Region region, IEnumerable<EntityBase> newObjects)
        {
            var result = new List<DeletedEntity>();
            DeletedEntity deletedEntity;
            foreach (var labelContent in region.LabelContents)
            {
                foreach (var zce in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    // Only rich text inside zone containers is compared; loose entities on the
                    // label are never checked.
                    foreach (var newEntity in zce.LabelEntities.OfType<RichTextEntity>().Where(x => newObjects.Contains(x)))
                    {
                        foreach (var existingEntity in zce.LabelEntities.OfType<RichTextEntity>().Where(x => !newObjects.Contains(x)))
                        {
                            // An existing entity that matches several new ones is listed once per
                            // match.
                            if (newEntity.LineNumber == existingEntity.LineNumber)
                            {
                                deletedEntity = new DeletedEntity(existingEntity, region, 
                                    labelContent.LabelNumber, zce.ZoneId);

                                result.Add(deletedEntity);
                            }
                        }
                    }
                }
            }

            // Removal happens after the scan so the collections being enumerated are not changed
            // mid-loop.
            foreach (var re in result)
            {
                re.RemoveEntityFromRegion();
            }

            // The returned records can be used to put the removed entities back.
            return result;
        }

        /// <summary>
        /// Checks whether any label content holds two RichTextEntity items with the same line number in the same zone
        /// </summary>
        /// <param name="region"></param>
        /// <param name="newObjects"></param>
        /// <returns></returns>
        public static bool DoesDuplicateLinesExist(Region region, IEnumerable<EntityBase> newObjects)
        {
            var found = false;
            foreach (var lc in region.LabelContents)
            {
                if (found)
                {
                    continue;
                }

                foreach (var e in lc.LabelEntities)
                {
                    if (found)
                    {
                        continue;
                    }

                    RichTextEntity rte = null;
                    // A null zone id means the entity is not in any zone.
                    var zoneId = region.LabelContents.FindZoneIdByLabelEntity(e);
                    bool wasMoved = false;

                    foreach (var e2 in lc.LabelEntities)
                    {
                        // Only entities after e in the list are compared, so each pair is checked
                        // once.
                        if (wasMoved)
                        {
                            var zoneId2 = region.LabelContents.FindZoneIdByLabelEntity(e2);

                            // Entities outside any zone match each other, and zoned entities match
                            // only within the same zone.
                            if (zoneId == null && zoneId2 == null || zoneId == zoneId2)
                            {
                                if (e is RichTextEntity r1
                                    && e2 is RichTextEntity r2
                                    && r1.LineNumber == r2.LineNumber)
                                {
                                    rte = r2;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (e2 == e)
                            {
                                wasMoved = true;
                            }
                        }
                    }

                    // Once found, the remaining loops skip their work but still run to the end.
                    found |= rte != null;
                }
            }

            return found;
        }
    }
}
