/*
 * Holds the certificate signing request text read back from openssl's output file.
 */
namespace MetricsStore.Security.OpenSSL;

public sealed class SslCertificateRequestInfo
{
    public string RawText { get; set; }
}
