/*
 * Decides value equality of TerminalBlockModel instances by orientation, separator, default pitch
 * and the pitch sequence. GetHashCode hashes the same fields, so equal models get equal hashes, as
 * dictionaries and sets need.
 */
using BelneNor.Controls;
using System.Diagnostics.CodeAnalysis;

namespace BelneNor.Models.TerminalBlock
{
    //Is used to compare if TerminalBlockModel instances are the same
    public class TerminalBlockModelEqualityComparer : EqualityComparer<TerminalBlockModel>
    {
        //compares two TerminalBlockModel instances
        public override bool Equals(TerminalBlockModel x, TerminalBlockModel y)
        {
            // Two nulls count as equal, and exactly one null as unequal.
            if (x is null && y is null)
            {
                return true;
            }
            if (x is null || y is null)
            {
                return false;
            }
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // SequenceEqual needs the same count and order, so [1, 2] and [2, 1] differ. It throws
            // ArgumentNullException if either PitchConfiguration is null.
            return x.IsVertical == y.IsVertical && x.Separator == y.Separator && x.DefaultPitch == y.DefaultPitch && x.PitchConfiguration.SequenceEqual(y.PitchConfiguration);
        }
        //Calculates the hash for a TerminalBlockModel instance
        public override int GetHashCode([DisallowNull] TerminalBlockModel model)
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                const int p = 16777619;
                int hash = (int)2166136261;
                hash = (hash * p) ^ model.IsVertical.GetHashCode();
                hash = (hash * 23) + (model.DefaultPitch.GetHashCode());
                hash = (hash * 23) + model.Separator.GetHashCode();
                // The pitches are folded in list order, matching the order-sensitive comparison in
                // Equals.
                foreach (var pitch in model.PitchConfiguration)
                {
                    hash = (hash * 23) + pitch.GetHashCode();
                }
                return hash;
            }
        }
    }
}
