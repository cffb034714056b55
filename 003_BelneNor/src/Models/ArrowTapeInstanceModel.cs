/*
 * An arrow tape instance that also carries a SymbolArrowmarkerBuilderUsStandard builder model.
 */
using Pipemarkers.ArrowTape;

namespace BelneNor.Models;

public class ArrowTapeInstanceModel : ArrowAndPipeInstanceModelBase
{
    public SymbolArrowmarkerBuilderUsStandard BuilderModel { get; set; }
}
