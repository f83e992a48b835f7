using System.IdentityModel.Tokens.Jwt;
using DraroVia.Common.Configuration;

namespace DraroVia.Common.Authentication
{
    /// <summary>
    /// Represents platform authenticator
    /// </summary>
    public interface IPlatformAuthenticator : IPlatformService
    {
        /// <summary>
        /// Initializes authenticator with credentials, required for platform authentication
        /// </summary>
        /// <param name="config">Platform configuration</param>
        void Initialize(IPlatformConfiguration config);

        /// <summary>
        /// Validates jwt token
        /// </summary>
        /// <param name="jwtToken">Submitted jwt token</param>
        /// <param name="errors">Validation errors</param>
        /// <returns>Null, if validation is failed</returns>
        JwtSecurityToken ValidateToken(string jwtToken, out string errors);
    }
}
