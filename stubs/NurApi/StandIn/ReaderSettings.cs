// Stand-in only (no NurApi type): what the stand-in reader reads. BELNENOR_NUR_TAGS names the tags in its field,
// separated by ';' (an EPC in hex, or a barcode's text); a scan reports them one after another, in turn.
// BELNENOR_NUR_SCAN_MS is how long a scan takes (200 ms). BELNENOR_NUR_TRIGGER_MS: while a reader is connected, its
// user presses the trigger and lets it go every that many ms (none by default).
namespace NurApiDotNet.StandIn
{
    public static class ReaderSettings
    {
        static int s_next;

        public static List<string> Tags { get; } =
            (Environment.GetEnvironmentVariable("BELNENOR_NUR_TAGS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();

        public static int ScanMillis { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("BELNENOR_NUR_SCAN_MS"), out var ms) ? ms : 200;

        public static int TriggerMillis { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("BELNENOR_NUR_TRIGGER_MS"), out var ms) ? ms : 0;

        /// <summary>The next tag in turn, or null when the field is empty.</summary>
        internal static string NextTag()
        {
            lock (Tags)
            {
                if (Tags.Count == 0)
                    return null;
                return Tags[s_next++ % Tags.Count];
            }
        }
    }
}
