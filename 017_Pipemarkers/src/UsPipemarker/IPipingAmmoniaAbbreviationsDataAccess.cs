/*
 * Declares listing, saving and existence checks for piping ammonia abbreviations, with the last
 * two returning a bool.
 */
using System.Collections.Generic;

namespace Pipemarkers.UsPipemarker
{
    public interface IPipingAmmoniaAbbreviationsDataAccess
    {
        IList<PipingAmmoniaAbbreviation> GetAmmoniaAbbreviations();
        bool SaveAmmoniaAbbreviation(PipingAmmoniaAbbreviation pipingAmmoniaAbbreviation);
        bool ExistAmmoniaAbbreviation(PipingAmmoniaAbbreviation pipingAmmoniaAbbreviation);
    }
}
