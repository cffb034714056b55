// Stand-in only (no real cable-test cloud, voice label or feedback service): runs the web services stand-in on its own
// until Ctrl+C, for the app started by the launcher. Point the app at it with HTTPS_PROXY=http://127.0.0.1:PORT and
// SSL_CERT_FILE=<the certificate file it prints>.
namespace WebServicesStandIn
{
    public static class Program
    {
        public static void Main()
        {
            using var services = new StandInWebServices().Start();
            Console.WriteLine($"Web services stand-in ({StandInWebServices.CableTestHost}, {StandInWebServices.VoiceHost}, {StandInWebServices.FeedbackHost}) on 127.0.0.1:{services.Port}");
            Console.WriteLine($"  HTTPS_PROXY=http://127.0.0.1:{services.Port}");
            Console.WriteLine($"  SSL_CERT_FILE={services.CertificatePath}");
            Console.WriteLine($"  cable-test folder: {WebServicesSettings.CableTestFolder}");
            Console.WriteLine($"  feedback folder: {WebServicesSettings.FeedbackFolder}");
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
