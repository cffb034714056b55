// Stand-in only (no real printer): runs the stand-in printer on its own until Ctrl+C, for the app started by the
// launcher. Point the app at it with BELNENOR_NSD_SERVICES, e.g. "M611-StandIn=127.0.0.1:9102".
namespace PrinterStandIn
{
    public static class Program
    {
        public static void Main()
        {
            using var printer = new StandInPrinter().Start();
            Console.WriteLine($"Stand-in printer {printer.DriverName} on 127.0.0.1: status port {printer.Port}, print port {printer.PrintPort}");
            printer.JobReceived += (s, job) => Console.WriteLine($"print job received over {job.Channel}: {job.Data.Length} bytes");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}
