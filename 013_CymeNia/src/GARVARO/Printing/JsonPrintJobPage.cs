/*
 * Models one page of a JSON print job and the objects nested inside it. A page holds a JsonPages,
 * which holds lists of layers and of pre-print and post-print operations, and each layer carries a
 * bitmap string, a compression name and an optional color. A page is created with empty lists that
 * can be filled through the internal setters or the list methods. Serialize on the page turns the
 * whole tree into bytes through the base class.
 */
using CymeNia.Common.Framework;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PE.Printing;

[DataContract]
public class JsonPrintJobPage : JsonDataContractBase<JsonPrintJobPage>
{
    [DataMember(Order = 1)]
    public string PrintFileName { get; private set; }

    [DataMember(Order = 2)]
    public string JobID { get; private set; }

    [DataMember(Order = 3)]
    public int PageNumber { get; private set; }

    [DataMember(Order = 4)]
    public int LabelWidth { get; private set; }

    [DataMember(Order = 5)]
    public int LabelHeight { get; private set; }

    [DataMember(Order = 6)]
    public JsonPages Pages { get; internal set; }

    public JsonPrintJobPage(string printFileName, string jobID, int pageNumber, int labelWidth, int labelHeight)
    {
        PrintFileName = printFileName;
        JobID = jobID;
        PageNumber = pageNumber;
        LabelWidth = labelWidth;
        LabelHeight = labelHeight;

        // Pages is created here so that callers can add layers and operations straight away
        // without checking for null.
        Pages = new JsonPages();
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}

[DataContract]
public class JsonPages : JsonDataContractBase<JsonPages>
{
    [DataMember(Order = 1)]
    public List<JsonLayer> Layers { get; internal set; }

    [DataMember(Order = 2)]
    public List<JsonPrePrintOperation> PrePrintOperations { get; internal set; }

    [DataMember(Order = 3)]
    public List<JsonPostPrintOperation> PostPrintOperations { get; internal set; }

    /// <summary>
    /// All three lists start empty, so a list that is never filled is written as an empty array
    /// rather than left out.
    /// </summary>
    public JsonPages()
    {
        Layers = new List<JsonLayer>();
        PrePrintOperations = new List<JsonPrePrintOperation>();
        PostPrintOperations = new List<JsonPostPrintOperation>();
    }
}

[DataContract]
public class JsonLayer : JsonDataContractBase<JsonLayer>
{
    [DataMember(Order = 2)]
    public string Bitmap { get; private set; }

    [DataMember(Order = 3)]
    public string Compression { get; private set; }

    /// <summary>
    /// The color of the layer.
    /// Only needed for monochrome prints.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 3)]
    public JsonColor Color { get; private set; }

    /// <summary>
    /// A null colorRgb leaves Color out of the JSON because of EmitDefaultValue = false, which
    /// suits layers that are not monochrome.
    /// </summary>
    public JsonLayer(JsonColor colorRgb, string bitmap, string compression)
    {
        Color = colorRgb;
        Bitmap = bitmap;
        Compression = compression;
    }
}

[DataContract]
public class JsonColor : JsonDataContractBase<JsonLayer>
{
    /// <summary>
    /// Each channel is stored exactly as given; the constructor does not check its range.
    /// </summary>
    public JsonColor(int red, int green, int blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }

    [DataMember(Order = 1)]
    public int Red { get; private set; }

    [DataMember(Order = 2)]
    public int Green { get; private set; }

    [DataMember(Order = 3)]
    public int Blue { get; private set; }
}

[DataContract]
public class JsonPrePrintOperation : JsonDataContractBase<JsonPrePrintOperation>
{
    /// <summary>
    /// The class declares no data members, so each instance serializes as an empty JSON object.
    /// </summary>
    public JsonPrePrintOperation()
    {
    }
}

[DataContract]
public class JsonPostPrintOperation : JsonDataContractBase<JsonPostPrintOperation>
{
    /// <summary>
    /// Format: Cut
    /// where Cut can be 0 (full cut), 1 (partial cut), or 2 (cut at end of each job)
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 1)]
    public string Cut { get; private set; }

    /// <summary>
    /// Format: Separator
    /// where Separator can be 0 or 1
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 1)]
    public string Separator { get; private set; }

    /// <summary>
    /// Format: Tear
    /// where Tear can be 0 or 1
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 1)]
    public string Tear { get; private set; }

    /// <summary>
    /// Format: SetByPrinter
    /// where SetByPrinter is always 1
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 1)]
    public string SetByPrinter { get; private set; }

    /// <summary>
    /// Format: [size of label up stream to move left, size of label down stream to move right]
    /// Example: 5,9
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 1)]
    public IEnumerable<string> XYCuts { get; private set; }

    /// <summary>
    /// Every argument defaults to null, and null members are left out of the JSON, so only the
    /// operations passed in appear. For example, new JsonPostPrintOperation(cut: "0") yields an
    /// object that contains just Cut. Tear has no parameter, so it stays null and is never written
    /// for objects built here.
    /// </summary>
    public JsonPostPrintOperation(string cut = null, string separator = null, IEnumerable<string> xycut = null, string setByPrinter = null)
    {
        Cut = cut;
        Separator = separator;
        XYCuts = xycut;
        SetByPrinter = setByPrinter;
    }
}
