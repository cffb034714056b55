/*
 * Picks the XML data loader for a pipemarker standard. EuropeanCLP and UK get their own loaders,
 * and every other standard falls back to the generic loader, which is passed the standard. Load
 * errors come back through error.
 */
using System.IO;
using Pipemarkers.ArrowTape;
using Pipemarkers.UKStandard;

namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public static class PipemarkerDataAccessFactory
    {
        public static PipemarkerXmlDataAccessBase GetPipemarkerDataAccess(PipemarkerStandard standard, Stream pipemarkerData, out string error)
        {
            switch (standard)
            {
                case PipemarkerStandard.EuropeanCLP:
                    return new SymbolArrowmarkerDataAccessLayer(pipemarkerData, out error);
                case PipemarkerStandard.UK:
                    return new UKPipemarkerDataAccess(pipemarkerData, out error);
            }

            return new PipemarkerDataAccessLayer(standard, pipemarkerData, out error);
        }
    }
}
