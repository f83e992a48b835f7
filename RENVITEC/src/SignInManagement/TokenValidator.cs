/*
 * Builds JWT validation parameters from a token manager's signing key, issuer and audience, and
 * plugs in two callbacks. Lifetime checking is delegated to the token manager's own validator. The
 * replay hook instead checks that the token's session still exists for its username. As a result,
 * a token stops validating as soon as its session is removed, even before it expires.
 */
using Microsoft.IdentityModel.Tokens;
using NLog;
using SignInManagement.Session;
using System;
using System.Security.Claims;
using TokenManagement;

using IdentityModelTokenValidationResult = Microsoft.IdentityModel.Tokens.TokenValidationResult;
using LanroLia.Common.SignInManagement;
using DraroVia.Common.Log;

namespace SignInManagement
{
    internal class TokenValidator : ITokenValidator
    {
        private SessionsManager _sessionManager;
        private ITokenManager _tokenManager;

        public TokenValidationParameters TokenValidationParameters { get; }

        public TokenValidator(SessionsManager sessionManager, ITokenManager tokenManager)
        {
            _sessionManager = sessionManager;
            _tokenManager = tokenManager;

            TokenValidationParameters = GetTokenValidationParameters(tokenManager);
        }

        public bool ValidateTokenLifeTime(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters)
        {
            // The library calls this delegate in place of its built-in lifetime check.
            return _tokenManager.TokenValidator.ValidateTokenLifeTime(notBefore, expires, securityToken, validationParameters);
        }

        public bool ValidateTokenReplay(DateTime? expirationTime, string securityToken, TokenValidationParameters validationParameters)
        {
            // The hook ignores expirationTime and reads the claims again from the raw token string
            // to find the session.
            var claims = _tokenManager.ReadTokenClaims(securityToken);

            return _sessionManager.ValidateUserSession(claims.SessionId, claims.Username);
        }


        private TokenValidationParameters GetTokenValidationParameters(ITokenManager tokenManager)
        {
            // A zero ClockSkew removes the library's default five-minute grace period, so a
            // five-minute access token is rejected the moment it expires.
            var tokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = tokenManager.Signature.SignInKey,

                ValidateIssuer = true,
                ValidIssuer = tokenManager.Signature.Issuer,

                ValidateAudience = true,
                ValidAudience = tokenManager.Signature.Audience,

                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero,
                RequireExpirationTime = true,

                TokenReplayValidator = ValidateTokenReplay,
                LifetimeValidator = ValidateTokenLifeTime,

                ValidateTokenReplay = true,

                AuthenticationType = "Bearer"
            };
            return tokenValidationParameters;
        }
    }
}
