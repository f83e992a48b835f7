using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;

namespace DraroVia.Common.Authentication.Token
{
    /// <summary>
    /// The GenerateToken overloads differ by the double lifetime. A bool cannot convert to double,
    /// so (id, uid, name, true) picks the first overload, while 30 picks the second as 30 minutes.
    /// Likewise 1.5 means 90 seconds.
    /// </summary>
    public interface ITokenGenerator
    {
        /// <summary>
        /// Return the signin key
        /// </summary>
        SecurityKey SignInKey { get; }

        /// <summary>
        /// Returns the flow token key
        /// </summary>
        SecurityKey FlowTokenKey { get; }

        /// <summary>
        /// Returns the token issuer
        /// </summary>
        string Issuer { get; }

        /// <summary>
        /// Returns the token audience
        /// </summary>
        string Audience { get; }

        /// <summary>
        /// Generates a new token with the specified session id, user id and username
        /// </summary>
        string GenerateToken(string sessionId, string userId, string username, bool skipRole = false);

        /// <summary>
        /// Generates a new token with the specified session id, user id, username and session lifetime
        /// </summary>
        string GenerateToken(string sessionId, string userId, string username, double sessionLifetimeInMinutes, bool skipRole = false);

        /// <summary>
        /// Generates a new login token with subject 
        /// </summary>
        string GenerateLoginToken(X509Certificate2 certificate, string subClaimValue);
        
        /// <summary>
        /// Generates a new flow token with the specified user id and username
        /// </summary>
        string GenerateFlowToken(string userId, string username);

        /// <summary>
        /// Reads the token claims from the specified token
        /// </summary>
        TokenClaims ReadClaimsFromToken(string token);

        /// <summary>
        /// longTime defaults to false, so a refresh token is short-lived unless a caller opts in.
        /// </summary>
        string GenerateRefreshToken(string username, string sessionId, bool longTime = false);
    }
}
