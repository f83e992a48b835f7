using Microsoft.IdentityModel.Tokens;
using DraroVia.Common.Authentication.DTO;
using System.Security.Cryptography.X509Certificates;

namespace DraroVia.Common.Authentication.Token
{
    /// <summary>
    /// Tracks issued, flow and session tokens. The two CreateToken overloads differ in result: the
    /// session form returns a DtoAuthResult, while the certificate form returns a bare token
    /// string. An int lifetime such as 15 converts implicitly to 15.0 minutes.
    /// </summary>
    public interface ITokenManager
    {
        /// <summary>
        /// Exposes the generator directly, including SignInKey, FlowTokenKey, Issuer and Audience.
        /// </summary>
        ITokenGenerator TokenGenerator { get; }

        /// <summary>
        /// Checks installer token
        /// </summary>
        /// <param name="token">Installer token</param>
        /// <returns>true when token exists; otherwise false</returns>
        bool CheckTokenExists(string token);

        /// <summary>
        /// Checks installer flow token
        /// </summary>
        /// <param name="flowToken">Installer flow token</param>
        /// <returns>true when token exists; otherwise false</returns>
        bool CheckFlowTokenExists(string flowToken);

        /// <summary>
        /// Updates issued token
        /// </summary>
        void UpdateIssuedTokens();

        /// <summary>
        /// Revokes token
        /// </summary>
        /// <param name="token"></param>
        void RevokeToken(string token);

        /// <summary>
        /// Revokes installer flow token
        /// </summary>
        /// <param name="flowToken">Installer flow token</param>
        void RevokeFlowToken(string flowToken);

        /// <summary>
        /// Revokes session tokens
        /// </summary>
        /// <param name="sessionId">Session Id</param>
        void RevokeAllTokensForSession(string sessionId);

        /// <summary>
        /// Creates new token
        /// </summary>
        DtoAuthResult CreateNewToken(string sessionId, string userId, string username, bool skipRole = false, bool autologin = false);

        /// <summary>
        /// Creates token
        /// </summary>
        DtoAuthResult CreateToken(string sessionId, string userId, string username, double sessionLifetimeInMinutes, bool skipRole = false);

        /// <summary>
        /// Creates new login token for specific sub claim value
        /// </summary>
        string CreateToken(X509Certificate2 certificate, string subClaimValue);

        /// <summary>
        /// Creates new flow token
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="username">Username</param>
        /// <returns></returns>
        string CreateFlowToken(string userId, string username);

        /// <summary>
        /// Refreshes token
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="userId">User ID</param>
        DtoAuthResult RenewToken(string token, string userId);

        /// <summary>
        /// Reads user token claims
        /// </summary>
        TokenClaims ReadTokenClaims(string token);
    }
}
