/*
 * Result codes for a requested printer operation, numbered 1 to 6, each paired through EnumMember
 * with the string value it takes when serialized.
 */
using System.Runtime.Serialization;

namespace PE.Ble
{
    public enum ApolloOperationRequestResult
    {
        [EnumMember(Value = "BUSY")]
        Busy = 1,
        [EnumMember(Value = "NOT_READY")]
        NotReady = 2,
        [EnumMember(Value = "REQUEST_ARGS_ERROR")]
        RequestArgumentsInvalid = 3,
        [EnumMember(Value = "NOT_CONNECTED")]
        NotConnected = 4,
        [EnumMember(Value = "WRONG_PTYPE")]
        WrongPrinter = 5,
        [EnumMember(Value = "")]
        Accepted = 6,
    }
}
