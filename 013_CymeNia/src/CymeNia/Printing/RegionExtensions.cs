using System.Linq;
using CymeNia.UDF;

namespace CymeNia.Printing
{
    public static class RegionExtensions
    {
        /// <summary>
        /// Puts each label's items in drawing order, lowest z-order first (items of equal z-order keep their
        /// order).
        /// </summary>
        public static void SortByZOrder(this Region region)
        {
            foreach (LabelContent labelContent in region.LabelContents)
            {
                var sorted = labelContent.LabelEntities.OrderBy(e => e.ZOrder).ToList();
                labelContent.LabelEntities.Clear();
                foreach (EntityBase entity in sorted)
                    labelContent.LabelEntities.Add(entity);
            }
        }
    }
}
