/*
 * Provides JWT checks that depend on server-side state: a lifetime callback, a replay callback
 * that consults the token manager's registry, and a complete flow-token check. Initialize must be
 * called first. It resolves the token manager, generator and session manager from configuration,
 * and the replay and flow checks use those services. It returns this so it can be chained after
 * construction.
 */
using DraroVia.Common.Authentication.SessionManagement;
using DraroVia.Common.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace DraroVia.Common.Authentication.Token
{
    public class JwtTokenValidator : ITokenValidator
    {
        private ITokenGenerator _tokenGenerator = null;
        private ITokenManager _tokenManager = null;

        private IUserSessionManager _sessionManager = null;

        public JwtTokenValidator Initialize(IPlatformConfiguration cfg)
        {
            _tokenManager = cfg.GetServiceInstance<ITokenManager>();
            _tokenGenerator = cfg.GetServiceInstance<ITokenGenerator>();
            _sessionManager = cfg.GetServiceInstance<IUserSessionManager>();

            return this;
        }

        /// <summary>
        /// Same rule as PlatformAuthenticator's validator: a token is rejected only once the
        /// current UTC time is past ValidTo, with no skew allowance and no notBefore check.
        /// </summary>
        public bool ValidateTokenLifeTime(DateTime? notBefore,
                                        DateTime? expires,
                                        SecurityToken securityToken,
                                        TokenValidationParameters validationParameters)
        {
            DateTime now = DateTime.UtcNow;

            if (securityToken?.ValidTo is DateTime tokenTime)
            {
                if (now > tokenTime)
                {
                    return false;
                }
            }

            return true;
        }

        public bool ValidateTokenReplay(DateTime? expirationTime,
                                        string securityToken,
                                        TokenValidationParameters validationParameters)
        {
            // Tokens missing from the manager's registry fail. That includes tokens never issued
            // there, tokens revoked, and expired tokens, which CheckTokenExists purges first.
            if (!_tokenManager.CheckTokenExists(securityToken))
            {
                return false;
            }

            TokenClaims claims = _tokenManager.ReadTokenClaims(securityToken);

            // When expiration is required and the stored claims end before the expirationTime
            // passed in, the token is revoked as well as rejected. Later calls then fail at the
            // existence check.
            if (validationParameters.RequireExpirationTime &&
                claims.ValidTo < expirationTime)
            {
                _tokenManager.RevokeToken(securityToken);

                return false;
            }

            return true;
        }

        public bool ValidateFlowToken(string flowToken, string username)
        {
            SecurityKey securityKey = _tokenGenerator.FlowTokenKey;

            // The handler skips the lifetime check here. Expiry is tested further down against the
            // parsed claims, so that an expired flow token can also be revoked.
            TokenValidationParameters validationParameters = new TokenValidationParameters()
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = false,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = securityKey
            };

            var tokenHandler = new JwtSecurityTokenHandler();

            try
            {
                tokenHandler.ValidateToken(flowToken, validationParameters, out SecurityToken token);

                // A bad signature, a parse failure or a non-JWT result returns false without
                // revoking anything.
                if (token as JwtSecurityToken == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            // A correctly signed flow token must still be registered, so a revoked one fails here.
            if (!_tokenManager.CheckFlowTokenExists(flowToken))
            {
                return false;
            }

            TokenClaims claims = _tokenManager.ReadTokenClaims(flowToken);
            // username must not be null. The subject must equal it exactly, using a case-sensitive
            // ordinal comparison.
            if (!username.Equals(claims.Subject))
            {
                return false;
            }

            // An expired flow token is removed on its first failed check, so later calls stop at
            // the existence step.
            if (DateTime.UtcNow > claims.ValidTo)
            {
                _tokenManager.RevokeFlowToken(flowToken);

                return false;
            }

            return true;
        }

    }
}
