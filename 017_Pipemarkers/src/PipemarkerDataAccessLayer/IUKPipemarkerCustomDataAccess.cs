/*
 * Extends custom pipemarker data with the BasicIdColors and SafetyAndColorCodes lists and with
 * classifications, all replaceable, plus saving of a custom UK classification.
 */
using Pipemarkers.UKStandard;
using System.Collections.Generic;

namespace Pipemarkers.PipemarkerDataAccessLayer
{
    public interface IUKPipemarkerCustomDataAccess : IPipeMarkerCustomDataAccess
    {
        IEnumerable<PipemarkerColorNorm> BasicIdColors { get; set; }
        IEnumerable<PipemarkerColorNorm> SafetyAndColorCodes { get; set; }
        List<PipemarkerClassification> Classifications { get; set; }
        void SaveClassification(CustomUKPipemarkersClassification classification);
    }
}
