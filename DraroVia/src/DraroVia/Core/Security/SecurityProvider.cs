/*
 * Supplies the platform's HTTPS certificate and adds certificates to its store, delegating the
 * certificate work to OpenSSLHelper. The constructor fixes the thumbprint, the default SSL
 * parameters and three PEM paths read from the app configuration. GetHttpsCertificate prefers a
 * certificate found in the store by that thumbprint and otherwise goes through the configured
 * files.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using DraroVia.Common;
using DraroVia.Common.Authentication.AccountProviders;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Core.Environment;
using DraroVia.Utils;
using DraroVia.Utils.Extensions;

namespace DraroVia.Core.Security
{
    public class SecurityProvider : ISecurityProvider
    {
        /// <summary>
        ///   Default logger instance.
        /// </summary>
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Optional; when null or empty the store is never searched.
        /// </summary>
        private string _platformCertThumbprint;
        //Reference to default SSL certificate settings
        private readonly SSLCertificateParameters _defaultSslParams;
        private readonly string _rootCertificatePath;
        private readonly string _hostCertificatePath;
        private readonly string _hostCertPrivateKeyPath;

        /// <summary>
        /// Only the thumbprint is optional; the default SSL parameters are used whenever a caller
        /// passes no settings.
        /// </summary>
        internal SecurityProvider(SSLCertificateParameters defaultSslParams, string platformCertThumbprint = null)
        {
            _platformCertThumbprint = platformCertThumbprint;
            _defaultSslParams = defaultSslParams;

            try
            {
                // Keys use the colon-separated section path of Microsoft.Extensions.Configuration.
                _rootCertificatePath = Singleton<PlatformParametersRepository>.Instance.AppConfig
                    .GetObject<string>("Certificates:RootCACertificatePath");
                _hostCertificatePath = Singleton<PlatformParametersRepository>.Instance.AppConfig
                    .GetObject<string>("Certificates:HttpsCertificatePath");
                _hostCertPrivateKeyPath = Singleton<PlatformParametersRepository>.Instance.AppConfig
                    .GetObject<string>("Certificates:HttpsCertificatePrivateKeyPath");
            }
            catch(InvalidOperationException e)
            {
                // Only InvalidOperationException is caught; any other exception escapes the
                // constructor. All three paths are reset together, so even paths read before the
                // failing lookup end up null.
                _logger.Warn("Could not get certificates path from config, using default values", e);
                _rootCertificatePath = null;
                _hostCertificatePath = null;
                _hostCertPrivateKeyPath = null;
            }

        }

        #region Internal methods

        #region ISecurityProvider implementation

        /// <summary>
        /// Get HTTPS certificate for specified IP
        /// </summary>
        /// <param name="ipForCertificate"></param>
        /// <param name="sslCertificateSettings"></param>
        /// <returns></returns>
        public X509Certificate2 GetHttpsCertificate(string ipForCertificate,
                                                    SSLCertificateParameters sslCertificateSettings = null)
        {
            X509Certificate2 pfxCertificate = null;

            //Get either platform certificate from store or create/load certificate from file
            if(!string.IsNullOrEmpty(_platformCertThumbprint))
            {
                _logger.Trace("Searching certificate [Thumbprint: '" + _platformCertThumbprint + "']...");
                // A null result from the store falls through to the file-based branch below.
                pfxCertificate = OpenSSLHelper.GetCertificateFromStore(_platformCertThumbprint);
            }

            if (pfxCertificate != null)
            {
                return pfxCertificate;
            }

            // Per-call settings win over the defaults: passing null uses the SSL parameters given
            // to the constructor. The return value of this call is not used.
            OpenSSLHelper.GetValidCertificate(ipForCertificate, (sslCertificateSettings ?? _defaultSslParams), true,
                _rootCertificatePath, _hostCertificatePath, _hostCertPrivateKeyPath);

            // In this branch the certificate handed back is built from the host PEM certificate
            // and key paths, not from the call above.
            return OpenSSLHelper.GeneratePfxFileFromPem(_hostCertificatePath, _hostCertPrivateKeyPath);

        }

        /// <summary>
        /// Add new certificate to the platform certificate storage
        /// </summary>
        /// <param name="certificateRawData">Raw data of certificate to add</param>
        /// <returns></returns>
        public Boolean AddCertificate(byte[] certificateRawData)
        {
            // Returns the helper's result unchanged.
            return OpenSSLHelper.AddCertificateToStore(certificateRawData);
        }

        /// <summary>
        /// - Get authentication certificates for SSL authentication
        /// </summary>
        /// <returns></returns>
        public X509Certificate2[] GetAuthCertificates()
        {
            throw new NotImplementedException();
        }
        #endregion

        #endregion
    }
}
