using System.Linq;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    public static class EntityCollectionExtensions
    {
        /// <summary>
        /// Whether any item of the label is printed.
        /// </summary>
        public static bool ContainsPrintEntities(this EntityCollection entities)
        {
            return entities.Any(e => e.CanPrint);
        }

        /// <summary>
        /// Whether any item of the label is cut, a group counting when any item directly in it is.
        /// </summary>
        public static bool ContainsCutEntities(this EntityCollection entities)
        {
            return entities.Any(e => e.CanCut || (e is GroupEntity group && group.EntityList.Any(member => member.CanCut)));
        }
    }
}
