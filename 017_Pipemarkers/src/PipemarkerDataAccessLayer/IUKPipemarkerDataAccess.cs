/*
 * Extends pipemarker data access with the BasicIdColors and SafetyAndColorCodes lists, a
 * replaceable custom data source, and loading of custom data and saving of custom classifications.
 */
using System.Collections.Generic;

namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public interface IUKPipemarkerDataAccess : IPipeMarkerDataAccess
    {
        IEnumerable<PipemarkerColorNorm> BasicIdColors { get; }
        IEnumerable<PipemarkerColorNorm> SafetyAndColorCodes { get; }
        IUKPipemarkerCustomDataAccess CustomDataAccess { get; set; }
        void LoadCustomDataAccess();
        void SaveCustomClassification(Pipemarkers.UKStandard.CustomUKPipemarkersClassification classification);
    }
}
