/*
 * Treats two entities as equal when their IDs match, through one shared instance usable with
 * dictionaries, sets and LINQ; hashing the ID keeps equal entities in the same bucket, and both
 * arguments must be non-null.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using CymeNia.Common;
using CymeNia.UDF.Extensions;


namespace CymeNia.UDF
{
    public class EntityBaseIDComparer : IEqualityComparer<EntityBase>
    {
        private static EntityBaseIDComparer _entityBaseIDComparer = new EntityBaseIDComparer();

        private EntityBaseIDComparer()
        {
        }

        public static EntityBaseIDComparer Instance
        {
            get { return _entityBaseIDComparer; }
        }

        public bool Equals(EntityBase x, EntityBase y)
        {
            return x.ID == y.ID;
        }

        public int GetHashCode(EntityBase x)
        {
            return x.ID.GetHashCode();
        }
    }
}
