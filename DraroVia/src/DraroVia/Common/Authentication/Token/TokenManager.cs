/*
 * Keeps an in-memory registry of issued access tokens and flow tokens, and the validator accepts a
 * token only while it is listed here. Access tokens are generated through the token generator and
 * stored with their expiry and session id. Expired ones are purged lazily before checks and
 * creation, and tokens can be removed one at a time or per session. Flow tokens sit in a separate
 * set with no expiry tracking. Certificate login tokens are returned but never registered.
 */
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
#nullable enable
namespace DraroVia.Common.Authentication.Token
{
    public class TokenManager : ITokenManager
    {
        public class IssuedTokenData
        {
            public string Value { get; private set; }
            public DateTime ValidTo { get; private set; }
            public string UserSession { get; private set; }

            internal static IssuedTokenData CreateFromJwtToken(string token, string userSession)
            {
                var tokenHandler = new JwtSecurityTokenHandler();
                // Parses the token without validating it, only to record its expiry for purging.
                JwtSecurityToken securityToken = tokenHandler.ReadJwtToken(token);

                return new IssuedTokenData
                {
                    Value = token,
                    ValidTo = securityToken.ValidTo,
                    UserSession = userSession
                };
            }
        }
        
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        private ITokenGenerator _tokenGenerator;

        /// <summary>
        /// Keyed by the full token string. The value keeps the expiry and the session id that
        /// RevokeAllTokensForSession matches on.
        /// </summary>
        private readonly ConcurrentDictionary<string, IssuedTokenData> _issuedTokens = new ();

        /// <summary>
        /// Used as a set, so the byte value carries no meaning.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _issuedFlowTokens = new ();

        public TokenManager(ITokenGenerator tokenGen)
        {
            _tokenGenerator = tokenGen;
        }

        public ITokenGenerator TokenGenerator => _tokenGenerator;

        public DtoAuthResult RenewToken(string token, string userId)
        {
            TokenClaims oldTokenClaims = _tokenGenerator.ReadClaimsFromToken(token);
            // The new token keeps the old session, user, subject and lifetime length, but its
            // window starts now. For example, a 5-minute token renewed at 10:03 runs until 10:08.
            // The old token stays registered.
            return CreateToken(oldTokenClaims.SessionId, oldTokenClaims.UserId, oldTokenClaims.Subject, oldTokenClaims.LifeTimeInMinutes, skipRole:false);
        }

        public TokenClaims ReadTokenClaims(string token)
        {
            return _tokenGenerator.ReadClaimsFromToken(token);
        }

        /// <summary>
        /// Requests validation and erease of expired tokens.
        /// </summary>
        public void UpdateIssuedTokens()
        {
            // Iterates over a snapshot so entries can be removed while looping.
            KeyValuePair<string, IssuedTokenData>[] allTokens = _issuedTokens.ToArray();
            foreach (var tokenData in allTokens)
            {
                // Only tokens whose ValidTo is already past are removed, so one expiring exactly
                // now remains until a later call.
                if (tokenData.Value.ValidTo < DateTime.UtcNow)
                {
                    _issuedTokens.TryRemove(tokenData.Key, out _);
                }
            }
        }

        public bool CheckTokenExists(string token)
        {
            // Purging first makes an expired token report as absent even though it was never
            // revoked.
            UpdateIssuedTokens();
            return _issuedTokens.Keys.Contains(token);
        }

        public void RevokeToken(string token)
        {
            if (!_issuedTokens.TryRemove(token, out IssuedTokenData _))
            {
                _logger.Error("Failed to delete token.");
            }
        }

        public bool CheckFlowTokenExists(string flowToken)
        {
            return _issuedFlowTokens.ContainsKey(flowToken);
        }

        public void RevokeFlowToken(string flowToken)
        {
            if (!_issuedFlowTokens.TryRemove(flowToken, out _))
            {
                _logger.Error("Failed to delete flow token.");
            }
        }

        public void RevokeAllTokensForSession(string sessionId)
        {
            // Matches on the session id stored at creation. Renewed tokens keep their session id,
            // so they are included too.
            List<KeyValuePair<string, IssuedTokenData>> tokens = _issuedTokens.Where(token => token.Value.UserSession == sessionId).ToList();

            try {
                foreach (KeyValuePair<string, IssuedTokenData> token in tokens)
                {
                    if (!_issuedTokens.TryRemove(token.Value.Value, out IssuedTokenData _))
                    {
                        // The log shows only the token's first four characters, then XXXX, then
                        // its last four characters in reverse order.
                        _logger.Warn($"Failed to revoke token for session [SessionId:{sessionId}, Token:{new string(token.Value.Value.Take(4).ToArray())}XXXX{new string(token.Value.Value.Reverse().Take(4).ToArray())}].");
                    }
                }
            } catch {}
        }

        public DtoAuthResult CreateNewToken(String sessionId, string userId, string username, bool skipRole = false, bool autologin = false)
        {
            UpdateIssuedTokens();

            string newToken = _tokenGenerator.GenerateToken(sessionId, userId, username, skipRole);
            
            // If an identical token string is already registered, the failure is logged and the
            // token is still returned.
            if (!_issuedTokens.TryAdd(newToken, IssuedTokenData.CreateFromJwtToken(newToken, sessionId)))
            {
                _logger.Error("Failed to save new token.");
            }

            return new DtoAuthResult { AccessToken = newToken };
        }

        /// <summary>
        /// Like CreateNewToken, but with an explicit lifetime in minutes instead of the generator's
        /// configured one. RenewToken calls this overload.
        /// </summary>
        public DtoAuthResult CreateToken(String sessionId, string userId, string username, double sessionLifetimeInMinutes, bool skipRole = false)
        {
            UpdateIssuedTokens();

            string newToken = _tokenGenerator.GenerateToken(sessionId, userId, username, sessionLifetimeInMinutes, skipRole);
            
            if (!_issuedTokens.TryAdd(newToken, IssuedTokenData.CreateFromJwtToken(newToken, sessionId)))
            {
                _logger.Error("Failed to save new token.");
            }

            return new DtoAuthResult { AccessToken = newToken };
        }

        public string CreateToken(X509Certificate2 certificate, string subClaimValue)
        {
            return _tokenGenerator.GenerateLoginToken(certificate, subClaimValue);
        }

        public string CreateFlowToken(string userId, string username)
        {
            string generatedToken = _tokenGenerator.GenerateFlowToken(userId, username);
            // Flow tokens are registered with no expiry. They stay until RevokeFlowToken removes
            // them, which ValidateFlowToken does when it finds a token expired.
            _issuedFlowTokens.TryAdd(generatedToken, 0);

            return generatedToken;
        }

    }
}
