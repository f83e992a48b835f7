/*
 * Holds the certificate file locations and generation flags; the four internal paths are
 * overwritten by MSSecurityProvider from management configuration.
 */
using MetricsStore.Utils.Configuration;
using DraroVia.Common.Configuration;

namespace MetricsStore.Security
{
    public class CertificatesOptions
    {
        internal string HttpsCertPath { get; set; }

        internal string HttpsPrivateKeyPath { get; set; }

        internal string CARootCertPath { get; set; }

        internal string CARootPrivateKeyPath { get; set; }

        public bool GenerateRootCertificate { get; set; }

        public bool GenerateHttpsCertificate { get; set; }
    }
}
