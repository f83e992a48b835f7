/*
 * Wraps raw certificate bytes and parses them into a new X509Certificate2 on each
 * CreateCertificate call.
 */
#nullable disable

using System.Security.Cryptography.X509Certificates;

namespace MetricsStore.Security.OpenSSL
{
    public sealed class SslCertificateInfo
    {
        public byte[] RawData { get; set; }

        public X509Certificate2 CreateCertificate()
        {
            return new X509Certificate2(RawData);
        }
    }
}
