/*
 * Shared base for arrow and pipe marker instances: each gets a new Guid id and starts at one copy.
 */
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace BelneNor.Models;

public abstract class ArrowAndPipeInstanceModelBase
{
    public Guid Id { get; } = Guid.NewGuid();
    public int NumberOfCopies { get; set; } = 1;
    public Design Design { get; set; }
    public LabelPartInfo PartInfo { get; set; }
}
