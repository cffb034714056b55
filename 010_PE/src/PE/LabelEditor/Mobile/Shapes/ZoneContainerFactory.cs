/*
 * Builds one StackedTextShape per zone entity, in input order, and fills each one with the shapes
 * ShapeFactory makes for the zone's label entities, all on the same label number.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Renderers;
using PE.LabelProperties;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile.Shapes
{
    public static class ZoneContainerFactory
    {
        public static IEnumerable<IShape> RecreateZoneShapes(Region region, IEnumerable<ZoneContainerEntity> zoneEntities, 
                                                             int labelNumber)
        {
            var zoneContainers = new List<IShape>();

            foreach (var zoneEntity in zoneEntities)
            {
                var zoneContainer = new StackedTextShape(zoneEntity, labelNumber);
                zoneContainer.ZoneId = zoneEntity.ZoneId;
                foreach (var entity in zoneEntity.LabelEntities)
                {
                    var shape = ShapeFactory.GetShape(entity.ShapeTypeId, entity, labelNumber);
                    // Entities for which the factory returns null are skipped; ParentGroup is set
                    // before AddShape, which sets it again.
                    if (shape != null)
                    {
                        shape.ParentGroup = zoneContainer;
                        zoneContainer.AddShape(shape);
                    }
                }

                zoneContainers.Add(zoneContainer);
            }

            return zoneContainers;
        }
    }
}
