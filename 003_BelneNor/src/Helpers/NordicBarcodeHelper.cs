/*
 * Holds one shared NurApi reader; IsConnected is false while none is set.
 */
using NurApiDotNet;

namespace BelneNor.Helpers
{
    public static class NordicBarcodeHelper
    {
        public static NurApi Nur { get; set; }
        public static bool IsConnected => Nur?.ConnectionStatus == NurTransportStatus.Connected;
    }
}
