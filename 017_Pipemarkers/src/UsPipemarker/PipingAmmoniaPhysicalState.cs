/*
 * Holds one ammonia physical state option: its display description, short initials and the
 * AmmoniaStandard.PhysicalStates value it represents, all set by the constructor and settable
 * afterwards.
 */
using Pipemarkers.Standards;
using Pipemarkers.Common;

namespace Pipemarkers.UsPipemarker
{
    public class PipingAmmoniaPhysicalState
    {
        public string Description { get; set; }
        public string Initials { get; set; }
        public AmmoniaStandard.PhysicalStates Key { get; set; }

        public PipingAmmoniaPhysicalState(string description, string initials, AmmoniaStandard.PhysicalStates key)
        {
            Description = description;
            Initials = initials;
            Key = key;
        }
    }
}
