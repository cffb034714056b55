using System.Collections.Generic;
using System.Linq;

namespace BelneNor.Models.PatchPanel
{
    /// <summary>
    /// Equality comparer for patch panel models.
    /// </summary>
    public class PatchPanelModelEqualityComparer : EqualityComparer<PatchPanelModel>
    {
        /// <summary>
        /// Checks if two patch panel models are equal.
        /// </summary>
        /// <param name="x">The first patch panel model.</param>
        /// <param name="y">The second patch panel model.</param>
        public override bool Equals(PatchPanelModel x, PatchPanelModel y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            if (ReferenceEquals(x, y))
                return true;

            // Distance is compared exactly as a double, so values differing by rounding are
            // unequal.
            return x.IsVertical == y.IsVertical &&
                   x.Separator == y.Separator &&
                   x.Distance == y.Distance &&
                   x.PortConfiguration.SequenceEqual(y.PortConfiguration);
        }

        /// <summary>
        /// Gets the hash code for a patch panel model.
        /// </summary>
        /// <param name="model">The patch panel model.</param>
        public override int GetHashCode(PatchPanelModel model)
        {
            unchecked
            {
                // Null models are not handled here; model must be non-null.
                int hash = (int)2166136261;
                // Port values are folded in order, matching the ordered SequenceEqual in Equals.
                hash = (hash * 16777619) ^ model.IsVertical.GetHashCode();
                hash = (hash * 23) + model.Distance.GetHashCode();
                hash = (hash * 23) + (int)model.Separator;
                foreach (var pole in model.PortConfiguration)
                {
                    hash = (hash * 23) + pole.GetHashCode();
                }
                return hash;
            }
        }
    }
}
