/*
 * Collects a zone's rich text entities and never returns other entity types.
 */
using CymeNia.UDF;

namespace BelneNor.ExtensionMethods;

public static class ZoneContainerEntityExtensions
{
    public static IEnumerable<EntityBase> GetLabelObjectsWithoutWiremarkDuplicates(this ZoneContainerEntity zoneContainerEntity)
    {
        var rteList = new List<EntityBase>();
        int lastOriginalTextLineNumber = zoneContainerEntity.LineNumberOfLastOriginalText;
        foreach (var rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
        {
            if (!zoneContainerEntity.IsWiremarked)
                rteList.Add(rte);
            else
            {
                if (rte.LineNumber <= lastOriginalTextLineNumber)
                    rteList.Add(rte);
            }
        }

        return rteList;
    }
}
