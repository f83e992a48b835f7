/*
 * Validates incoming JWTs against the authentication certificates supplied by the security
 * provider, which Initialize fetches from the platform configuration. The public ValidateToken
 * tries each certificate in turn and stops at the first one whose RSA public key accepts the
 * token. Exceptions from the failed attempts are gathered into an errors string. The private
 * overload checks signature and expiry but not issuer or audience, and it rejects tokens that lack
 * a subject.
 */
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace DraroVia.Common.Authentication
{
    public class PlatformAuthenticator : IPlatformAuthenticator, IPlatformService
    {

        private ISecurityProvider _securityProvider = null;
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public PlatformAuthenticator(IPlatformConfiguration cfg)
        {
            // ValidateToken relies on the provider resolved here, so the configuration must be
            // able to supply an ISecurityProvider before any validation.
            Initialize(cfg);
        }

        public void Initialize(IPlatformConfiguration config)
        {
            _securityProvider = config.GetServiceInstance<ISecurityProvider>();
        }

        /// <summary>
        /// Validates JWT token.
        /// </summary>
        /// <param name="jwtToken">JSON formatted token to validate.</param>
        /// <param name="errors">[out] Reasons why token is invalid.</param>
        /// <returns>Valid JwtToken or NULL if token is invalid.</returns>
        public JwtSecurityToken ValidateToken(string jwtToken, out string errors)
        {
            _logger.Debug("Validating JWT token.");

            // On success errors stays null. On failure it holds one line per certificate that
            // threw. It is empty when none threw, for example when there are no certificates or
            // every signature-valid token lacked a subject.
            errors = null;

            JwtSecurityToken result = null;

            X509Certificate2[] certificates = _securityProvider.GetAuthCertificates();

            StringBuilder errorBuilder = new StringBuilder();

            foreach(var certificate in certificates)
            {
                try
                {
                    // result is overwritten on every pass. A certificate whose attempt throws or
                    // returns null therefore leaves it null, and the loop moves on to the next
                    // certificate.
                    result = ValidateToken(jwtToken, certificate);
                }
                catch(Exception e)
                {
                    //To not interrupt search loop at first error
                    errorBuilder.AppendLine($"{e.GetType()}: {e.Message}");
                }
 
                if (result != null)
                {
                    _logger.Debug("Token validated successfully. Auth certificate thumbprint: " + certificate.Thumbprint);
                    break;
                }
            }

            if (result == null)
            {
                errors = errorBuilder.ToString();
            }

            return result;
        }

        private JwtSecurityToken ValidateToken(string jwtToken, X509Certificate2 certificate)
        {
            var securityKey = new RsaSecurityKey(certificate.GetRSAPublicKey());

            // Tokens with any issuer or audience pass. The custom LifetimeValidator takes the
            // place of the handler's built-in expiry check.
            var validationParameters = new TokenValidationParameters()
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                LifetimeValidator = LifetimeValidator,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = securityKey
            };

            SecurityToken token;

            new JwtSecurityTokenHandler().ValidateToken(jwtToken, validationParameters, out token);

            // A signature-valid token with a missing or empty sub claim counts as invalid. It
            // returns null instead of throwing, so it adds no line to the errors text.
            if (token is JwtSecurityToken tokenAsJwt)
            {
                if (string.IsNullOrEmpty(tokenAsJwt.Subject))
                {
                    return null;
                }
            }

            return token as JwtSecurityToken;
        }

        private bool LifetimeValidator(DateTime? notBefore,
                                        DateTime? expires,
                                        SecurityToken securityToken,
                                        TokenValidationParameters validationParameters)
        {
            DateTime now = DateTime.UtcNow;

            // Only expiry is checked, against the current UTC time with no skew allowance, and
            // notBefore is ignored. A token with ValidTo 12:00:00 is rejected at 12:00:01.
            if (securityToken?.ValidTo is DateTime tokenTime)
            {
                if (now > tokenTime)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
