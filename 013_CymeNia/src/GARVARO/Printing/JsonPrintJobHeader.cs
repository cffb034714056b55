/*
 * Holds the job-level fields of a JSON print job and turns them into bytes through the base
 * class's SerializeToJson. Every value is set once in the constructor, and the private setters
 * stop outside code from changing it afterwards. The DataMember Order values fix the sequence of
 * members in the output.
 */
using System.Runtime.Serialization;
using CymeNia.Common.Framework;

namespace PE.Printing;

[DataContract]
public class JsonPrintJobHeader : JsonDataContractBase<JsonPrintJobHeader>
{
    [DataMember(Order = 1)]
    public string JobID { get; private set; }

    [DataMember(Order = 2)]
    public string JobName { get; private set; }

    /// <summary>
    /// EmitDefaultValue = false leaves this member out of the JSON when it is null. JobTime,
    /// SubstratePart and UserPostPrintOperation behave the same way, while the other strings are
    /// written even when they are null.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 3)]
    public string JobCreator { get; private set; }

    [DataMember(EmitDefaultValue = false, Order = 4)]
    public string JobTime { get; private set; }

    [DataMember(Order = 5)]
    public int NumberOfPages { get; private set; }

    [DataMember(EmitDefaultValue = false, Order = 6)]
    public string SubstratePart { get; private set; }

    [DataMember(Order = 7)]
    public string JobType { get; private set; }

    [DataMember(Order = 8)]
    public string JobSource { get; private set; }

    [DataMember(Order = 9)]
    public string JobClientId { get; private set; }

    [DataMember(EmitDefaultValue = false, Order = 10)]
    public string UserPostPrintOperation { get; private set; }

    public JsonPrintJobHeader(string jobID, string jobName, string jobCreator, string jobTime, int numberOfPages, string substratePart, string jobType, string jobClientId, string userPostPrintOperation)
    {
        JobID = jobID;
        JobName = jobName;
        JobCreator = jobCreator;
        JobTime = jobTime;
        NumberOfPages = numberOfPages;
        SubstratePart = substratePart;
        JobType = jobType;
        // JobSource has no constructor parameter, so every header reports "Mobile".
        JobSource = "Mobile";
        JobClientId = jobClientId;
        UserPostPrintOperation = userPostPrintOperation;
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
