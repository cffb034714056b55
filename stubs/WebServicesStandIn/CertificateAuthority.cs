// Stand-in only (no real cable-test cloud or voice label service): the stand-in's own certificate authority. Its
// certificate (ca.pem) and key (ca-key.pem) are written to a folder on first start and read back after, so a client
// that trusts ca.pem (SSL_CERT_FILE) keeps trusting it; each host the proxy answers for gets a server certificate
// signed by it.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace WebServicesStandIn
{
    public sealed class CertificateAuthority
    {
        readonly X509Certificate2 _ca;
        readonly Dictionary<string, X509Certificate2> _hosts = new Dictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);

        public CertificateAuthority(string folder)
        {
            Directory.CreateDirectory(folder);
            CertificatePath = Path.Combine(folder, "ca.pem");
            var keyPath = Path.Combine(folder, "ca-key.pem");
            if (!File.Exists(CertificatePath) || !File.Exists(keyPath))
            {
                using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var request = new CertificateRequest("CN=BelneNor Web Services Stand-In CA", key, HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
                File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
                File.WriteAllText(CertificatePath, created.ExportCertificatePem());
            }
            _ca = X509Certificate2.CreateFromPemFile(CertificatePath, keyPath);
        }

        /// <summary>The PEM file of the authority's certificate, for SSL_CERT_FILE.</summary>
        public string CertificatePath { get; }

        /// <summary>A server certificate (with its key) for the host, made once per run.</summary>
        public X509Certificate2 ForHost(string host)
        {
            lock (_hosts)
            {
                if (_hosts.TryGetValue(host, out var known))
                    return known;
                using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(host);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_ca, true, false));
                var notAfter = DateTimeOffset.UtcNow.AddYears(1);
                if (notAfter > _ca.NotAfter)
                    notAfter = _ca.NotAfter;
                using var signed = request.Create(_ca, DateTimeOffset.UtcNow.AddDays(-1), notAfter, RandomNumberGenerator.GetBytes(16));
                // Exported and read back so that SslStream gets a certificate whose key it can use on every platform.
                var certificate = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
                _hosts[host] = certificate;
                return certificate;
            }
        }
    }
}
