/*
 * Lists the two kinds of graphic that a symbol arrow tape can carry.
 */
namespace Pipemarkers.ArrowTape
{

    public enum SymbolArrowTapeGraphicsType
    {
        Arrow,
        Image
    }
}
