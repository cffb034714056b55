/*
 * Declares listing, saving and existence checks for stored legend texts.
 */
using System.Collections.Generic;

namespace Pipemarkers.UkPipemarker
{
    public interface ILegendTextDataAccess
    {
        IList<string> GetLegendTexts();
        bool SaveLegendTexts(string legendText);
        bool ExistLegendTexts(string legendText);
    }
}
