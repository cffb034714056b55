/*
 * Holds a list of created entities, a list of deleted entities and a settable flag, which callers
 * fill and read.
 */
using System.Collections.Generic;
using CymeNia.UDF;
using Pe = CymeNia.UDF;

namespace CymeNia.BuildUDF
{
    public class CreatedAndDeletedEntityModel
    {
        /// <summary>
        /// Both lists hold Pe.DeletedEntity items and are set only in the constructor, so the
        /// getters never return null.
        /// </summary>
        private List<Pe.DeletedEntity> _createdEntities;
        private List<Pe.DeletedEntity> _deletedEntities;

        /// <summary>
        /// Returns the live list, so callers add and remove entries on it directly.
        /// </summary>
        public List<Pe.DeletedEntity> CreatedEntities => _createdEntities;

        public List<Pe.DeletedEntity> DeletedEntities => _deletedEntities;

        public bool WasWireMarked { get; set; }

        public CreatedAndDeletedEntityModel()
        {
            _createdEntities = new List<Pe.DeletedEntity>();
            _deletedEntities = new List<Pe.DeletedEntity>();
        }
    }
}
