/*
 * Builds a token manager that uses RSA-SHA512 with fixed issuer and audience strings, taking its
 * keys from the authentication certificates a security provider supplies. Create fills a
 * parameters object and hands it to TokenManagerFactory. The key resolver is passed as a delegate,
 * so certificates are read only when the keys it returns are enumerated, not when Create runs.
 */
using Microsoft.IdentityModel.Tokens;
using NLog;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using TokenManagement.JwtTokenProvider;

namespace TokenManagement.CertificateBasedTokenManager
{
    public class CertificateBasedTokenManagerFactory
    {
        #region Constants

        private const string DefaultIssuerName = "issuer";

        private const string DefaultAudienceName = "audience";

        #endregion

        #region Private fields

        private ISecurityProvider _securityProvider;

        private ILogger _logger = PlatformLogManager.GetDefaultLogger();

        #endregion

        #region Constructors

        public CertificateBasedTokenManagerFactory(ISecurityProvider securityProvider)
        {
            _securityProvider = securityProvider;
        }

        #endregion

        #region Public functions

        public ITokenManager Create()
        {
            return new TokenManagerFactory(CreateDefaultParameters()).Create();
        }

        #endregion

        #region Private functions

        private TokenGeneratorParameters CreateDefaultParameters()
        {
            // Every manager this factory creates gets the same issuer and audience values.
            var parameters = new TokenGeneratorParameters()
            {
                Issuer = DefaultIssuerName,
                Audience = DefaultAudienceName,
                SecurityAlg = SecurityAlgorithms.RsaSha512,
                SigningKeyResolver = GetSignInKeys
            };

            return parameters;
        }

        /// <summary>
        /// Each enumeration reads the certificates again and wraps each one's RSA public key, so a
        /// changed certificate set is picked up without rebuilding the manager.
        /// </summary>
        private IEnumerable<SecurityKey> GetSignInKeys()
        {
            var authCertificates = GetAuthCertificates();
            foreach(var authCert in authCertificates)
                yield return new RsaSecurityKey(authCert.GetRSAPublicKey());
        }

        private System.Security.Cryptography.X509Certificates.X509Certificate2[] GetAuthCertificates()
        {
            try
            {
                // ToArray runs the provider's sequence inside the try, so errors raised while
                // enumerating it are caught here too.
                return this._securityProvider.GetAuthCertificates().ToArray();
            }
            catch(Exception ex)
            {
                // On failure the resolver yields no keys instead of throwing.
                _logger.Error($"Get authentication certificates error. Message: '{ex.Message}'.");
                _logger.Debug($"Stack trace: {ex.StackTrace}");
                return Array.Empty<System.Security.Cryptography.X509Certificates.X509Certificate2>();
            }
        }

        #endregion
    }
}
