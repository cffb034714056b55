using System.Linq;

namespace BelneNor.Models.BreakerBox
{
    /// <summary>
    /// Equality comparer for breaker box models.
    /// </summary>
    public class BreakerBoxModelEqualityComparer : EqualityComparer<BreakerBoxModel>
    {
        /// <summary>
        /// Checks if two breaker box models are equal.
        /// </summary>
        /// <param name="x">The first breaker box model.</param>
        /// <param name="y">The second breaker box model.</param>
        public override bool Equals(BreakerBoxModel x, BreakerBoxModel y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            if (ReferenceEquals(x, y))
                return true;

            // Width is compared exactly as a double, so values differing by rounding are unequal.
            return x.IsVertical == y.IsVertical &&
                   x.Separator == y.Separator &&
                   x.BreakerWidth == y.BreakerWidth &&
                   x.PoleConfiguration.SequenceEqual(y.PoleConfiguration);
        }

        /// <summary>
        /// Gets the hash code for a breaker box model.
        /// </summary>
        /// <param name="model">The breaker box model.</param>
        public override int GetHashCode(BreakerBoxModel model)
        {
            unchecked
            {
                // Null models are not handled here; model must be non-null.
                int hash = (int)2166136261;
                // Pole values are folded in order, matching the ordered SequenceEqual in Equals.
                hash = (hash * 16777619) ^ model.IsVertical.GetHashCode();
                hash = (hash * 23) + model.BreakerWidth.GetHashCode();
                hash = (hash * 23) + (int)model.Separator;
                foreach (var pole in model.PoleConfiguration)
                {
                    hash = (hash * 23) + pole.GetHashCode();
                }
                return hash;
            }
        }
    }
}
