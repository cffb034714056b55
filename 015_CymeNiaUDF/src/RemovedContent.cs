using System;
using System.Collections.Generic;

namespace CymeNia.UDF
{
    /// <summary>
    /// What a deleted label held: its number and its entities, each with the zone container it stood
    /// in, so the label can be put back.
    /// </summary>
    public class RemovedContent
    {
        public RemovedContent(int labelNumber)
        {
            LabelNumber = labelNumber;
            LabelEntities = new List<RemovedEntity>();
        }

        public int LabelNumber { get; }

        public IList<RemovedEntity> LabelEntities { get; }

        /// <summary>
        /// One entity of the deleted label; ZoneId is the zone of its container, or null when it
        /// stood directly on the label.
        /// </summary>
        public class RemovedEntity
        {
            public RemovedEntity(EntityBase entity, Guid? zoneId)
            {
                Entity = entity;
                ZoneId = zoneId;
            }

            public EntityBase Entity { get; }

            public Guid? ZoneId { get; }
        }
    }
}
