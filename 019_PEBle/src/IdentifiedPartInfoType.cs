/*
 * Outcomes of identifying a part, numbered from 0 by default; two of them carry EnumMember text
 * values.
 */
using System.Runtime.Serialization;

namespace PE.Ble
{
    public enum IdentifiedPartInfoType : int
    {
        PartWasFound,

        [EnumMember(Value = "INVALID_SHAPE_DETECTED")]
        MediaInvalid,

        [EnumMember(Value = "PART_NOT_FOUND")]
        PartNotFound,

        PartWasFoundWithYNumber
    }
}
