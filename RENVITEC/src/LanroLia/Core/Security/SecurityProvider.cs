/*
 * Supplies X509 certificates for HTTPS and authentication, handing store lookups, certificate
 * creation and store insertion to OpenSSLHelper. For HTTPS, it first looks in the store for the
 * certificate whose thumbprint was given at construction. If none is found, it asks the helper for
 * a valid certificate, using per-call SSL parameters or the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DraroVia.Common;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using NLog;

namespace LanroLia.Core.Security
{
    public class SecurityProvider : ISecurityProvider, IPlatformService
    {
        private static class SecurityConfiguration
        {
            public const string RootSection = "Authentication";

            public const string CertificateThumbprint = "CertificateThumbprint";

            public const string WinRegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Cyleno\\AHV";

            public const string Thumbprint = "Thumbprint";
        }
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Optional; when null or empty, GetHttpsCertificate skips the store lookup entirely.
        /// </summary>
        private string _platformCertThumbprint;
        /// <summary>
        /// Fallback SSL parameters used whenever a caller passes none to GetHttpsCertificate.
        /// </summary>
        private readonly SSLCertificateParameters _defaultSslParams;

        public SecurityProvider(SSLCertificateParameters defaultSslParams, string platformCertThumbprint = null)
        {
            _platformCertThumbprint = platformCertThumbprint;
            _defaultSslParams = defaultSslParams;
        }

        public X509Certificate2 GetHttpsCertificate(string ipForCertificate, SSLCertificateParameters sslCertificateSettings = null)
        {
            if (!String.IsNullOrEmpty(_platformCertThumbprint))
            {
                _logger.Trace($"Searching certificate [Thumbprint: '{_platformCertThumbprint}']...");
                var certificate = OpenSSLHelper.GetCertificateFromStore(_platformCertThumbprint);
                // A configured thumbprint with no matching store certificate falls through to the
                // helper instead of failing.
                if (certificate != null)
                {
                    return certificate;
                }
            }
            // ipForCertificate is only used on this fallback path, never for the thumbprint
            // lookup.
            return OpenSSLHelper.GetValidCertificate(ipForCertificate, sslCertificateSettings ?? _defaultSslParams, true);
        }

        public virtual X509Certificate2[] GetAuthCertificates()
        {
            // Materializes every certificate the helper returns from the store as an
            // X509Certificate2 array.
            return OpenSSLHelper.GetCertificatesFromStore().Cast<X509Certificate2>().ToArray();
        }

        public virtual X509Certificate2 GetAuthCertificate()
        {
            return null;
        }
        public bool AddCertificate(byte[] certificateRawData)
        {
            // The helper's boolean result is returned unchanged.
            return OpenSSLHelper.AddCertificateToStore(certificateRawData);
        }

        public virtual Task AddCertificateAsync(Stream dataStream)
        {
            return null;
        }

        public bool DeleteCertificate(X509Certificate2 certificate)
        {
            return false;
        }
    }
}
