/*
 * Holds one ammonia pressure level option: its display description, short initials and the
 * AmmoniaStandard.PressureLevels value it represents, all set by the constructor and settable
 * afterwards.
 */
using Pipemarkers.Standards;

namespace Pipemarkers.UsPipemarker
{
    public class PipingAmmoniaPressureLevel
    {
        public string Description { get; set; }
        public string Initials { get; set; }
        public AmmoniaStandard.PressureLevels Key { get; set; }

        public PipingAmmoniaPressureLevel(string description, string initials, AmmoniaStandard.PressureLevels key)
        {
            Description = description;
            Initials = initials;
            Key = key;
        }
    }
}
