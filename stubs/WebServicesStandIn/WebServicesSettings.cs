// Stand-in only (no real cable-test cloud, voice label or feedback service): the settings of the web services stand-in,
// each read from an environment variable once; a test or the launcher may also pass them to StandInWebServices.Start.
namespace WebServicesStandIn
{
    public static class WebServicesSettings
    {
        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

        static string LocalData(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name);

        /// <summary>BELNENOR_WEB_PORT: the proxy's port on 127.0.0.1 (the app's HTTPS_PROXY=http://127.0.0.1:PORT; 0 picks a free one).</summary>
        public static int Port { get; set; } = int.Parse(Env("BELNENOR_WEB_PORT", "9300"));

        /// <summary>BELNENOR_WEB_CERTS: the folder of the stand-in's certificate authority (ca.pem, which the app's
        /// SSL_CERT_FILE names, and ca-key.pem), written on first start and kept.</summary>
        public static string CertificateFolder { get; set; } = Env("BELNENOR_WEB_CERTS", LocalData("WebServicesStandIn"));

        /// <summary>BELNENOR_CABLETEST_FOLDER: the folder the cable-test cloud serves (layout in CableTestService.cs).</summary>
        public static string CableTestFolder { get; set; } = Env("BELNENOR_CABLETEST_FOLDER", LocalData("CableTestService"));

        /// <summary>BELNENOR_FEEDBACK_FOLDER: the folder the feedback service keeps each feedback it receives in.</summary>
        public static string FeedbackFolder { get; set; } = Env("BELNENOR_FEEDBACK_FOLDER", LocalData("FeedbackService"));
    }
}
