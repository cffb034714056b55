// Stand-in only (no real cable-test cloud, voice label or feedback service): an HTTP proxy on 127.0.0.1 that the app's
// HttpClient reaches through HTTPS_PROXY. A CONNECT to cabletest-api.example, labelintent.example or
// labels-service-funcs.example is answered "200 Connection established" and the tunnel's TLS is ended here with a
// certificate of the stand-in's authority (which the client trusts through SSL_CERT_FILE); the requests inside go to
// the cable-test cloud (CableTestService), the voice label service (VoiceLabelService) or the feedback service
// (FeedbackService). The site the app's connectivity check asks after its first (www.labelmaker.example) answers any
// request with an empty 200, as a reachable site does, so the app finds the network up. Plain HTTP requests in
// absolute form are routed by their host the same way. Any other host gets 502.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;

namespace WebServicesStandIn
{
    public sealed class StandInWebServices : IDisposable
    {
        public const string CableTestHost = "cabletest-api.example";
        public const string VoiceHost = "labelintent.example";
        public const string FeedbackHost = "labels-service-funcs.example";
        public const string ConnectivityCheckHost = "www.labelmaker.example";

        readonly List<TcpClient> _clients = new List<TcpClient>();
        Dictionary<string, Func<StandInRequest, StandInResponse>> _routes;
        CertificateAuthority _authority;
        TcpListener _listener;
        volatile bool _stopped;

        /// <summary>The port it listens on (after Start).</summary>
        public int Port { get; private set; }

        /// <summary>The PEM file of the stand-in's certificate authority, for the client's SSL_CERT_FILE (after Start).</summary>
        public string CertificatePath => _authority?.CertificatePath;

        /// <summary>Starts with the settings (environment variables, see WebServicesSettings).</summary>
        public StandInWebServices Start() =>
            Start(WebServicesSettings.Port, WebServicesSettings.CableTestFolder, WebServicesSettings.CertificateFolder, WebServicesSettings.FeedbackFolder);

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port), serving the cable-test folder, keeping
        /// its certificate authority in the certificate folder and the feedback it receives in the feedback folder
        /// (BELNENOR_FEEDBACK_FOLDER's unless given).</summary>
        public StandInWebServices Start(int port, string cableTestFolder, string certificateFolder, string feedbackFolder = null)
        {
            _authority = new CertificateAuthority(certificateFolder);
            var cableTest = new CableTestService(cableTestFolder);
            var voice = new VoiceLabelService();
            _routes = new Dictionary<string, Func<StandInRequest, StandInResponse>>(StringComparer.OrdinalIgnoreCase)
            {
                [CableTestHost] = cableTest.Handle,
                [VoiceHost] = voice.Handle,
                [FeedbackHost] = new FeedbackService(feedbackFolder ?? WebServicesSettings.FeedbackFolder).Handle,
                [ConnectivityCheckHost] = _ => new StandInResponse(200, "OK"),
            };
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync();
            return this;
        }

        public void Stop()
        {
            _stopped = true;
            _listener?.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                    client.Dispose();
                _clients.Clear();
            }
        }

        public void Dispose() => Stop();

        async Task AcceptAsync()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        async Task ServeAsync(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    string tunnelHost = null;
                    while (!_stopped && await StandInRequest.ReadAsync(stream, tunnelHost) is { } request)
                    {
                        if (request.Method == "CONNECT" && tunnelHost == null)
                        {
                            if (!_routes.ContainsKey(request.Host))
                            {
                                await new StandInResponse(502, "Bad Gateway").WriteAsync(stream, false);
                                return;
                            }
                            await stream.WriteAsync("HTTP/1.1 200 Connection established\r\n\r\n"u8.ToArray());
                            var tls = new SslStream(stream);
                            await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                            {
                                ServerCertificate = _authority.ForHost(request.Host),
                                ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 },
                            });
                            stream = tls;
                            tunnelHost = request.Host;
                            continue;
                        }

                        var response = Answer(request);
                        await response.WriteAsync(stream, request.KeepAlive);
                        if (!request.KeepAlive)
                            return;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or ObjectDisposedException or System.Security.Authentication.AuthenticationException)
            {
                // The client went away or spoke something else: the connection just ends.
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        StandInResponse Answer(StandInRequest request)
        {
            if (request.Host == null || !_routes.TryGetValue(request.Host, out var handle))
                return new StandInResponse(502, "Bad Gateway");
            try
            {
                return handle(request);
            }
            catch (Exception ex)
            {
                return StandInResponse.Error(500, "Internal Server Error", ex.Message);
            }
        }
    }
}
