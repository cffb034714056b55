/*
 * Bundles four public delegate fields that receive session state changes, print queue and bidi
 * property responses, and BMP bidi data; each stays null until assigned, so invoking one
 * unassigned throws.
 */
using PE.MonitoringEngine.Protocol;
using System;
using System.Collections.Generic;
using PE.MonitoringEngine.Protocol.BMP;

namespace PE.MonitoringEngine
{
    /// <summary>
    /// Class that encapsulates UI hook-ins/event handlers for IMonitoringEngine
    /// </summary>
    internal class ServiceSessionHandlers
    {
        public Action<SessionState> UpdateSessionState;
        public Action<List<PropertyGetResponse>> UpdatePrintQueueProperties;
        public Action<List<PropertyGetResponse>> UpdateBidiProperties;
        public Action<BmpData> UpdateBMPBidiProperties;
    } 
}
