/*
 * Supplies X509 certificates: an HTTPS certificate for an IP address with optional SSL parameters,
 * the authentication certificates, and adding a certificate from raw bytes.
 */
using System.Security.Cryptography.X509Certificates;

namespace DraroVia.Common.Security
{
    public interface ISecurityProvider
    {
        X509Certificate2 GetHttpsCertificate(string ipForCertificate,
            SSLCertificateParameters SSLCertificateSettings = null);

        X509Certificate2[] GetAuthCertificates();

        bool AddCertificate(byte[] certificateRawData);
    }
}
