using System;
using System.Collections.Generic;

namespace CymeNia.UDF.Obsolete
{
    /// <summary>
    /// A group of entities on one label as older files kept it: the IDs of its members. Loading
    /// turns it into a GroupEntity.
    /// </summary>
    public class Group
    {
        public Group()
        {
            EntityIds = new List<Guid>();
        }

        public int LabelNumber { get; set; }

        public List<Guid> EntityIds { get; private set; }
    }
}
