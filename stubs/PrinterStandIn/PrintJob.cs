// Stand-in only (no real printer): one print job as the stand-in printer received it.
namespace PrinterStandIn
{
    public sealed class PrintJob
    {
        /// <summary>The marker in front of each block of a JSON print job (the job header, then one block per page).</summary>
        static readonly byte[] JsonPrintJobGuid = { 0x7F, 0x42, 0xEE, 0x41, 0xA9, 0x1D, 0x40, 0x90, 0x9B, 0xEC, 0xFF, 0x7A, 0x66, 0x14, 0xCC, 0x22 };

        internal PrintJob(string channel, byte[] data)
        {
            Channel = channel;
            Data = data;
            ReceivedAt = DateTime.Now;
        }

        /// <summary>Where it came in: "tcp" (the print port), "rfcomm" (the print stream of a Bluetooth link) or "ble" (a Bluetooth LE printer's print job characteristic).</summary>
        public string Channel { get; }

        /// <summary>The bytes of the job, as sent.</summary>
        public byte[] Data { get; }

        public DateTime ReceivedAt { get; }

        /// <summary>
        /// The JSON blocks of a JSON print job (marker, 4-byte length, JSON), in order; empty for other print data.
        /// </summary>
        public IReadOnlyList<string> JsonBlocks() => ReadJsonBlocks(Data);

        /// <summary>The job's name and number of pages, as its header block gives them (none: the job number, 1 page).</summary>
        public (string Name, int Pages) Header(int number)
        {
            var blocks = JsonBlocks();
            try
            {
                using var header = System.Text.Json.JsonDocument.Parse(blocks.Count > 0 ? blocks[0] : "{}");
                var root = header.RootElement;
                var name = root.TryGetProperty("JobName", out var n) ? n.GetString() : null;
                var pages = root.TryGetProperty("NumberOfPages", out var p) && p.TryGetInt32(out var count) ? count : Math.Max(1, blocks.Count - 1);
                return (name ?? $"Job {number}", pages);
            }
            catch (System.Text.Json.JsonException)
            {
                return ($"Job {number}", 1);
            }
        }

        /// <summary>
        /// The JSON blocks of JSON print job data.
        /// </summary>
        public static IReadOnlyList<string> ReadJsonBlocks(byte[] data)
        {
            var blocks = new List<string>();
            // A job stored on the printer has its store header in front of the first block.
            var pos = Math.Max(0, data.AsSpan().IndexOf(JsonPrintJobGuid));
            while (pos + 20 <= data.Length && data.AsSpan(pos, 16).SequenceEqual(JsonPrintJobGuid))
            {
                var length = BitConverter.ToInt32(data, pos + 16);
                if (length < 0 || pos + 20 + length > data.Length)
                    break;
                blocks.Add(System.Text.Encoding.UTF8.GetString(data, pos + 20, length));
                pos += 20 + length;
            }
            return blocks;
        }
    }
}
