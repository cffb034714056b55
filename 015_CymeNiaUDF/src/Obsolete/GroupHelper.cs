using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Obsolete
{
    /// <summary>
    /// Turns the group and wiremark data of older files into the current model.
    /// </summary>
    public static class GroupHelper
    {
        /// <summary>
        /// Each group becomes a group entity on its label that takes in its member entities, which
        /// leave the label as separate entities.
        /// </summary>
        public static void ConvertGroups(List<Group> groups, Region region)
        {
            foreach (Group group in groups)
            {
                LabelContent content = region.LabelContents.Find(group.LabelNumber);
                if (content == null)
                    continue;

                List<EntityBase> members = group.EntityIds
                    .Select(id => content.LabelEntities.FirstOrDefault(e => e.ID == id))
                    .Where(e => e != null)
                    .ToList();
                if (members.Count == 0)
                    continue;

                var groupEntity = (GroupEntity)EntityFactory.GetLabelObject(GroupEntity.TYPE_ID);
                groupEntity.ParentRegion = region;
                groupEntity.Initialize();

                foreach (EntityBase member in members)
                {
                    region.RemoveLabelEntity(member, group.LabelNumber, false, false);
                    groupEntity.AddEntity(member);
                }

                region.AddLabelEntity(groupEntity, group.LabelNumber);
            }
        }

        /// <summary>
        /// Marks the listed zones of the label as wiremarked.
        /// </summary>
        public static void ConvertWiremarkInfo(WiremarkInfoCollection wiremarkInfos, Region region, int labelNumber)
        {
            LabelContent content = region.LabelContents.Find(labelNumber);
            if (content == null)
                return;

            foreach (WiremarkInfo info in wiremarkInfos)
            {
                ZoneContainerEntity zone = content.LabelEntities.FindZoneContainer(info.ZoneId);
                if (zone == null)
                    continue;

                zone.IsWiremarked = true;
                zone.LineNumberOfLastOriginalText = info.LineNumberOfLastOriginalText;
            }
        }
    }
}
